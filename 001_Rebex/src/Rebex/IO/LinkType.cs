/*
 * Link kind: Symbolic is 0 and Hard is 1.
 */
namespace Rebex.IO
{
	public enum LinkType
	{
		Symbolic = 0,
		Hard = 1
	}
}
