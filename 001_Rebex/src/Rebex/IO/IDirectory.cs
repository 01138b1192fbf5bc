/*
 * Directory handle that yields its entries one NodeUpdate at a time through ReadNextItem.
 */
namespace Rebex.IO
{
	internal interface IDirectory : IItem
	{
		NodeUpdate ReadNextItem();
	}
}
