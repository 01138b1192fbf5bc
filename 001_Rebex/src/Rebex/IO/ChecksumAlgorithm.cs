/*
 * Checksum algorithm codes set explicitly; the declaration order differs from the value order, and
 * 6 and 8 are unnamed.
 */
namespace Rebex.IO
{
	public enum ChecksumAlgorithm
	{
		SHA1 = 1,
		SHA256 = 3,
		SHA384 = 4,
		SHA512 = 5,
		MD5 = 7,
		SHA224 = 2,
		CRC32 = 9
	}
}
