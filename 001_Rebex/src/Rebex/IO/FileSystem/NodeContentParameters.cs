/*
 * Parameters handed to a node when its content is requested.
 */
namespace Rebex.IO.FileSystem
{
	public class NodeContentParameters
	{
	}
}
