/*
 * Carries one interactive login request to a handler: a name, instructions and a set of prompts.
 * The handler fills in responses through Items and then picks one of three outcomes. The outcome
 * is kept in a nullable bool: false (the initial value) means answer the prompts, true means
 * cancel, and null means the request is skipped. Cancel and Ignore both write that single field,
 * so the last call wins.
 */
using System;
using Rebex.Net;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Represents arguments for authentication request event.
    /// </summary>
	/// <decl>
	/// [System.SerializableAttribute()]
	/// </decl>
    //**********************************************************************************************
	[Serializable]
    public class SshAuthenticationRequestEventArgs : EventArgs {

        #region Fields

        private readonly string _name;
        private readonly string _instructions;
        /// <summary>
        /// Nullable so that one field can hold the ignore state as well as the cancel flag; there
        /// is no separate ignore flag.
        /// </summary>
        private bool? _cancel;
        private SshAuthenticationRequestItemCollection _items;

        #endregion
		
        #region Public members

        //******************************************************************************************
        /// <summary>
        /// Gets the name of the authentication request.
        /// </summary>
        //******************************************************************************************
		public string Name { get { return _name; } }

        //******************************************************************************************
        /// <summary>
        /// Gets the instructions of the authentication request.
        /// </summary>
        //******************************************************************************************
		public string Instructions { get { return _instructions; } }
		
		//******************************************************************************************
        /// <summary>
        /// Gets or sets a value determining whether or not all authentication shoud be canceled.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property determines whether the authentication process should be canceled or not. 
        /// If <b>true</b> is stored in this property, the authentication is canceled and no other 
        /// authentication method is to be attempted if requested.
        /// </para>
        /// <para>
        /// If this property is not set, <b>false</b> is used by default.
        /// </para>
        /// </remarks>
        //******************************************************************************************
		public bool Cancel {
			// Compares with true so that both false and null read as false; after Ignore, Cancel
			// therefore returns false while IsIgnored returns true.
			get { return _cancel == true; }
			// Setting either value clears an earlier Ignore, because the field is no longer null.
			set { _cancel = value; }
        }
		
        /// <summary>
        /// Null is reached only through Ignore, since the constructor and the Cancel setter always
        /// store a non-null value.
        /// </summary>
        internal bool IsIgnored { get { return _cancel == null; } }

        //******************************************************************************************
        /// <summary>
        /// Skips the request.
        /// </summary>
        //******************************************************************************************
        public void Ignore() {
            // A later Cancel assignment undoes this; calling Ignore again has no further effect.
            _cancel = null;
        }
		
        //******************************************************************************************
        /// <summary>
        /// Gets the responses.
        /// </summary>
        //******************************************************************************************
		public SshAuthenticationRequestItemCollection Items {
			get { return _items; }
		}
		
		#endregion

		#region Internal members

        internal SshAuthenticationRequestEventArgs(string name, string instructions, string[] promptTexts, bool[] showResponses) {
            _cancel = false;
            _name = name;
            _instructions = instructions;
            // The prompt texts and show-response flags are passed together to build the item
            // collection the handler answers through Items.
            _items = new SshAuthenticationRequestItemCollection(promptTexts, showResponses);
        }

        #endregion		
    } // SshAuthenticationRequestEventArgs
}
