/*
 * Carries a single text message as the payload of an event, so a handler receives it through the
 * read-only Message property. The value is fixed at construction and never changes afterwards.
 */
using System;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Represents instruction for handling data send &amp; received events.
    /// </summary>
	/// <decl>
	/// [System.SerializableAttribute()]
	/// </decl>
    //**********************************************************************************************
	[Serializable]
    public class SshMessageEventArgs : EventArgs {

        #region Fields

        /// <summary>
        /// Readonly, so only the constructor sets it; a null passed in is stored as is, and Message
        /// then returns null.
        /// </summary>
        private readonly string _message;

        #endregion

        #region Public members

        //******************************************************************************************
        /// <summary>
        /// Gets the message.
        /// </summary>
        //******************************************************************************************
		public string Message { get { return _message; } }

        //******************************************************************************************
        /// <summary>
        /// Initializes a new instance of the <see cref="SshMessageEventArgs"/> class 
        /// with the specified message.
        /// </summary>
        //******************************************************************************************
        public SshMessageEventArgs(string message) {
            // No check or copy is made; strings are immutable, so the stored value cannot change
            // later.
            _message = message;
        }

        #endregion

    } // SshMessageEventArgs
}
