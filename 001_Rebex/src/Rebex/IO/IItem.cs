/*
 * Base handle for opened files and directories: it closes, gracefully or not, and accepts new item
 * info.
 */
namespace Rebex.IO
{
	internal interface IItem
	{
		void Close(bool graceful);

		void SetItemInfo(NodeUpdate info);
	}
}
