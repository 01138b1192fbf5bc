/*
 * Describes one remote (reverse) forwarding: the address and port the server allocated, a Tag left
 * entirely to callers, and a queue of incoming forwarded channels that internal code fills and
 * drains in arrival order.
 */
namespace Rebex.Net
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds address and port which were allocated for the remote forwarding and are used for port forwarding.
    /// </summary>
    public class SshForwardingHandle
    {
        /// <summary>
        /// The queue is also the lock for both enqueue and dequeue, so one thread can add channels
        /// while another takes them; it is created once in the constructor and never replaced.
        /// </summary>
        Queue<ForwardedChannelInfo> _queue;
        #region Properties

        string address;
        /// <summary>
        /// Gets or sets the IP address of the remote port allocated for the remote (reverse) port forwarding.
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }
            // Only library code can set the address and port, once the server has allocated them.
            internal set
            {
                address = value;
            }
        }

        int port;
        /// <summary>
        /// Gets or sets the port number of the remote port allocated for the remote (reverse) port forwarding.
        /// </summary>
        public int Port
        {
            get
            {
                return port;
            }

            internal set
            {
                port = value;
            }
        }


        object tag;
        /// <summary>
        /// Gets or sets an object contains additional arbitrary data.
        /// </summary>
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }

        #endregion

        #region Constructor

        internal SshForwardingHandle()
        {
            _queue = new Queue<ForwardedChannelInfo>();
        }

        #endregion

        #region Internal use only methods

        internal void EnqueueRequest(ForwardedChannelInfo request)
        {
            lock (_queue)
            {
                _queue.Enqueue(request);
            }
        }

        internal ForwardedChannelInfo DequeueRequest()
        {
            lock (_queue)
            {
                // An empty queue gives null instead of letting Dequeue throw, so null just means
                // no channel is waiting.
                if (_queue.Count < 1)
                {
                    return null;
                }
                return _queue.Dequeue();
            }
        }
        #endregion

    }
}
