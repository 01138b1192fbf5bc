/*
 * Transfer progress stages numbered 1 to 5, with no member for 0.
 */
namespace Rebex.IO
{
	public enum TransferProgressState
	{
		DirectoryProcessing = 1,
		FileTransferring,
		FileTransferred,
		DataBlockProcessed,
		TransferCompleted
	}
}
