/*
 * An incoming forwarded channel that the SSH session announced for a remote forwarding; the
 * session queues it on the SshForwardingHandle and later accepts or rejects it.
 */
namespace Rebex.Net
{
	internal class ForwardedChannelInfo
	{
	}
}
