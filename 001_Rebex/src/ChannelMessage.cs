/*
 * Abstract base for channel messages, each of which routes itself to a socket through Accept.
 */
using System.Threading.Tasks;
internal abstract class ChannelMessage {
    public abstract Task Accept(ITlsSocket socket);
    protected ChannelMessage() { }
}
