/*
 * Compressor contract: SetInput supplies a byte range with a CipherFlags value, Process fills an
 * output range and returns an int, Finish returns an int, and State reports a HashKind.
 */
namespace Rebex.IO.Compression
{
	internal interface ICompressor
	{
		HashKind State { get; }

		void SetInput(byte[] input, int offset, int count, CipherFlags flag);

		int Process(byte[] output, int offset, int count);

		int Finish();
	}
}
