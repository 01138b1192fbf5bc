/*
 * Transfer method: Copy is 0 and Move is 1.
 */
namespace Rebex.IO
{
	public enum TransferMethod
	{
		Copy = 0,
		Move = 1
	}
}
