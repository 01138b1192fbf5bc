/*
 * Lets an event handler inspect a server's public key and its fingerprint, then decide through
 * Accept whether the connection goes on. The public constructor that takes a fingerprint fills in
 * only the fingerprint and leaves the key and server name null. The key-based constructors take
 * the fingerprint from the key itself. Accept starts false, so a handler that does nothing rejects
 * the key.
 */
using System;
using Rebex.Net;
using Rebex.Net.Ssh;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Represents arguments for fingerprint event.
    /// </summary>
	/// <decl>
	/// [System.SerializableAttribute()]
	/// </decl>
    //**********************************************************************************************
	[Serializable]
    public class SshFingerprintEventArgs : EventArgs {

        #region Fields

        /// <summary>
        /// Every constructor sets this, either directly or from serverKey.Fingerprint.
        /// </summary>
        private readonly SshFingerprint _fingerprint;
        private readonly SshPublicKey _serverKey;
        /// <summary>
        /// Only the internal constructor can give this a value; both public constructors leave it
        /// null.
        /// </summary>
        private readonly string _serverName;
        /// <summary>
        /// Not readonly because the handler writes it through Accept; the default false of a bool
        /// is the reject answer described in the remarks.
        /// </summary>
        private bool _accept;

        #endregion
		
        #region Public members
		
        //******************************************************************************************
        /// <summary>
        /// Gets the fingerprint of the public key being tested.
        /// </summary>
        //******************************************************************************************
		public SshFingerprint Fingerprint{ get { return _fingerprint; } }

        //******************************************************************************************
        /// <summary>
        /// Gets the public key being tested.
        /// </summary>
        //******************************************************************************************
		public SshPublicKey ServerKey { get { return _serverKey; } }

        internal string ServerName { get { return _serverName; } }

        //******************************************************************************************
        /// <summary>
        /// Gets or sets a value determining whether or not the key should be accepted.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property determines whether the connection should proceed. If <b>false</b> is stored 
        /// in this property, protocol is terminated, otherwise the action is allowed to proceed.
        /// </para>
        /// <para>
        /// If this property is not set, <b>false</b> is used by default.
        /// </para>
        /// </remarks>
        //******************************************************************************************
		public bool Accept {
			get { return _accept; }
			set { _accept = value; }
		}
		
        //******************************************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="SshFingerprintEventArgs"/> class 
        /// with the specified arguments.
        /// </summary>
        //******************************************************************************************
        public SshFingerprintEventArgs(SshFingerprint fingerprint) {
            // The key and server name stay null here, so ServerKey returns null for instances
            // built this way.
            _fingerprint = fingerprint;
        }
		
        //******************************************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="SshFingerprintEventArgs"/> class 
        /// with the specified arguments.
        /// </summary>
        //******************************************************************************************
        public SshFingerprintEventArgs(SshPublicKey serverKey): this(serverKey, null) {
        }

        #endregion


        #region Internal members

        /// <summary>
        /// The public key constructor chains here with a null serverName; a null serverKey fails
        /// with NullReferenceException when its Fingerprint property is read.
        /// </summary>
        internal SshFingerprintEventArgs(SshPublicKey serverKey, string serverName) {
            _serverKey = serverKey;
            // Taken from the key once, at construction time, rather than computed on each access.
            _fingerprint = serverKey.Fingerprint;
            _serverName = serverName;
        }

        #endregion
    } // SshFingerprintEventArgs
}
