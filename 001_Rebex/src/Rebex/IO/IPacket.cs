/*
 * Writes itself to a ByteWriter.
 */
namespace Rebex.IO
{
	internal interface IPacket
	{
		void WriteTo(ByteWriter writer);
	}
}
