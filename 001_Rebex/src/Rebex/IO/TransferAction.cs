/*
 * Current transfer action, numbered 1 to 4, with no member for 0.
 */
namespace Rebex.IO
{
	public enum TransferAction
	{
		Uploading = 1,
		Downloading,
		Deleting,
		Listing
	}
}
