/*
 * Lets a handler make a one-time decision on an incoming forwarded channel: Accept opens it
 * through the session and returns the channel, and Reject declines it. The decision is recorded in
 * a nullable bool that starts null. Internal code can read through Decision whether and how the
 * handler chose, and a second Accept or Reject throws.
 */
using System;
using Rebex;
using Rebex.Net;
using Rebex.Net.Ssh;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Represents arguments for the forwarding event. 
    /// </summary>
	/// <decl>
	/// [System.SerializableAttribute()]
	/// </decl>
    //**********************************************************************************************
	[Serializable]
    public class ForwardingRequestEventArgs : EventArgs {

        #region Fields

        private SshSession _session;
        private ForwardedChannelInfo _info;
        private SshForwardingHandle _handle;
        /// <summary>
        /// Null means no choice yet, true means accepted, false means rejected.
        /// </summary>
        private bool? _decision;

        #endregion
		
		#region Public members

        //******************************************************************************************
        /// <summary>
        /// Gets handle of the forwarding.
        /// </summary>          
        //******************************************************************************************
		public SshForwardingHandle Handle {
            get { return _handle; }
            private set { _handle = value; }
        }
		
        internal bool? Decision {
            get { return _decision; }
            private set { _decision = value; } 
        }

        //******************************************************************************************
        /// <summary>
        /// Accepts the forwarding channel.
        /// </summary>
        //******************************************************************************************
        public SshChannel Accept() {
            // Guards the single decision; the same check in Reject makes any second call of either
            // method throw.
            if (Decision != null) {
                throw new InvalidOperationException("Already accepted or rejected.");
            }

            // Recorded before the session call, so if macm throws, the decision still reads true
            // and a retry throws InvalidOperationException.
            Decision = true;
            return _session.macm(_info);
        }

        //******************************************************************************************
        /// <summary>
        /// Rejects the forwarding channel.
        /// </summary>
        //******************************************************************************************
        public void Reject() {
            if (Decision != null) {
                throw new InvalidOperationException("Already accepted or rejected.");
            }

            Decision = false;
            _session.macl(_info);
        }
		
		#endregion
		
		#region Internal members

        /// <summary>
        /// Handle goes through its private setter; the other two values are kept only so that _info
        /// can be passed back to _session when the handler decides.
        /// </summary>
        internal ForwardingRequestEventArgs(SshSession session, SshForwardingHandle handle, ForwardedChannelInfo info) {
            _session = session;
            Handle = handle;
            _info = info;
        }

        #endregion
	} // ForwardingRequestEventArgs
}
