/*
 * Holds a private copy of one block of extended channel data together with its type code, so a
 * handler can read the bytes independently of the buffer they were cut from.
 */
using System;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Exposes target data and inormation about extended data transfer.
    /// </summary>
	/// <decl>
	/// [System.SerializableAttribute()]
	/// </decl>
    //**********************************************************************************************
    [Serializable]
    public class SshExtendedDataReceivedEventArgs : EventArgs {
        #region Fields
        /// <summary>
        /// Sized exactly to the copied block, so Length equals the length passed to the
        /// constructor. GetData returns this same array, not a copy, so a handler that changes it
        /// changes it for every later reader.
        /// </summary>
        private readonly byte[] _data;
        private readonly int _code;
        //******************************************************************************************
        /// <summary>
        /// Gets the extended data buffer.
        /// </summary>
        //******************************************************************************************
        public byte[] GetData() { return _data; }
        //******************************************************************************************
        /// <summary>
        /// Gets the extended data buffer length.
        /// </summary>
        //******************************************************************************************
        public int Length { get { return _data.Length; } }
        //******************************************************************************************
        /// <summary>
        /// Gets the extended data type code.
        /// </summary>
        //******************************************************************************************
        public int TypeCode { get { return _code; } }
        #endregion

        #region Internal members
        internal SshExtendedDataReceivedEventArgs(int code, byte[] buffer, int offset, int length) {
            _code = code;
            _data = new byte[length];
            // Copies buffer[offset] through buffer[offset + length - 1]. For example, offset 4 and
            // length 10 copy bytes 4 to 13, and a range past the end of buffer makes Array.Copy
            // throw.
            Array.Copy(buffer, offset, _data, 0, length);
        }
        #endregion
    }
}
