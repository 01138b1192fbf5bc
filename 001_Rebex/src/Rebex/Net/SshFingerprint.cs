/*
 * Stores the encoded public key bytes themselves and hashes them only when asked, so one instance
 * can produce a fingerprint with any supported hash algorithm. The static factories take the key
 * as raw bytes or as Base-64 text. ToArray maps the chosen SignatureHashAlgorithm to a
 * HashingAlgorithmId and hashes the stored bytes, and both ToString overloads build on it. The
 * parameterless ToString and ToArray default to SHA-256. ToString() gives unpadded Base-64, while
 * ToString(algorithm) gives colon-separated lowercase hex.
 */
using System;
using System.Globalization;
using Rebex;
using Rebex.Security.Cryptography;
using Rebex.Security.Certificates;

namespace Rebex.Net {
    //**********************************************************************************************
    /// <summary>
    /// Implementation of public key fingerprint used by SSH-2 protocol.
    /// </summary>
    //**********************************************************************************************
    /// <threadsafety instance="true"/>
    /// <remarks>
    /// This class computes fingerprints of an encoded public key using a selectable hash algorithm, 
    /// which includes MD5 and SHA1 digests. It can be constructed from a Base-64 encoded public key or 
    /// an encoded public key. It can also convert to string or provide raw values.
    /// </remarks>
    [Serializable]
    public class SshFingerprint {

        #region Fields

        /// <summary>
        /// The encoded key, not a hash; it is never modified here, and every fingerprint is
        /// recomputed from it on each call.
        /// </summary>
        private readonly byte[] _data;

        #endregion


		#region Constructor

        /// <summary>
        /// Private, so instances come only from Compute and FromBase64String.
        /// </summary>
        SshFingerprint(byte[] value) {
            _data = value;
        }

        #endregion


		#region Static

        //******************************************************************************************
        /// <summary>
        /// Computes the fingerprint of the specified key.
        /// </summary>
        /// <param name="key">Encoded public key.</param>
        /// <returns>Newly created fingerprint instance.</returns>
        //******************************************************************************************
        public static SshFingerprint Compute(byte[] key) {
            // Only null is rejected; an empty array is accepted and hashed like any other key.
            if (key == null) throw new ArgumentNullException("key");
            // The caller's array is kept without copying, so changing it afterwards changes every
            // fingerprint this instance returns.
            return new SshFingerprint(key);
        }

        //******************************************************************************************
        /// <summary>
        /// Converts the specified Base-64 string to a <see cref="SshFingerprint"/> instance.
        /// </summary>
        /// <param name="encodedKey">Base-64 formated string.</param>
        /// <returns>Instance of the <see cref="SshFingerprint"/> created from the Base-64 string.</returns>
        /// <exception cref="System.ArgumentNullException">The <c>encodedKey</c> parameter is null.</exception>
        /// <exception cref="System.ArgumentException">The <c>encodedKey</c> parameter is not a valid Base-64 string.</exception>
        //******************************************************************************************
        public static SshFingerprint FromBase64String(string encodedKey) {
            if (encodedKey == null) throw new ArgumentNullException("encodedKey");
            byte[] key;
            try {
                // Decodes to the encoded key bytes, not to a hash, so the string must be the
                // Base-64 form of the key itself.
                key = Convert.FromBase64String(encodedKey);
            } catch (FormatException) {
                // FormatException is replaced by ArgumentException naming the parameter, as the
                // documented exception list states.
                throw new ArgumentException("Invalid Base-64 encoding.", "encodedKey");
            }
            return new SshFingerprint(key);
        }

        #endregion


		#region Public members

        //******************************************************************************************
        /// <summary>
        /// Returns the fingerprint as an array of SHA-256 hash bytes.
        /// </summary>
        /// <returns>Returns the fingerprint.</returns>
        /// <remarks>This method is deprecated. It is recommended to use method <see cref="SshFingerprint.ToArray(SignatureHashAlgorithm)" /> 
        /// which now allows for explicit hash algorithm specification.</remarks>
        //******************************************************************************************
        [Obsolete("ToArray() method has been deprecated. Please use ToArray(SignatureHashAlgorithm) instead.", false)]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] ToArray() {          
            // Keeps the old parameterless call working, with the same SHA-256 result as
            // ToArray(SignatureHashAlgorithm.SHA256).
            return ToArray(SignatureHashAlgorithm.SHA256);
        }        

        /// <summary>
        /// Returns the artificially generated fingerprint (as SHA256 hash of fingerprint) as a string.
        /// </summary>
        /// <returns>Returns the fingerprint as a string.</returns>
		public override string ToString() {
			// Uses Base-64 output, unlike ToString(algorithm), which defaults to hex. For SHA-256
			// the 32 hash bytes give 44 Base-64 characters, and trimming the single trailing '='
			// leaves 43.
			return ToString(SignatureHashAlgorithm.SHA256, true);
		}

        //******************************************************************************************
        /// <summary>
        /// Returns fingerprint using specified hash algorithm.
        /// </summary>
        /// <param name="algorithm">Specifies which hash algorithm shall be used.</param>
        /// <returns>Returns computed fingerprint using specified hash algorithm.</returns>
        //******************************************************************************************
        public byte[] ToArray(SignatureHashAlgorithm algorithm) {
            HashingAlgorithmId algId;

            // Translates the public enum into the hashing library's own identifiers one to one.
            switch (algorithm) {
                case SignatureHashAlgorithm.MD4:
                    algId = HashingAlgorithmId.MD4;
                    break;
                case SignatureHashAlgorithm.MD5:
                    algId = HashingAlgorithmId.MD5;
                    break;
                case SignatureHashAlgorithm.SHA1:
                    algId = HashingAlgorithmId.SHA1;
                    break;
                case SignatureHashAlgorithm.SHA224:
                    algId = HashingAlgorithmId.SHA224;
                    break;
                case SignatureHashAlgorithm.SHA256:
                    algId = HashingAlgorithmId.SHA256;
                    break;
                case SignatureHashAlgorithm.SHA384:
                    algId = HashingAlgorithmId.SHA384;
                    break;
                case SignatureHashAlgorithm.SHA512:
                    algId = HashingAlgorithmId.SHA512;
                    break;
                
                default:
                    // Any value not listed leaves algId at zero, so only the flag added next is
                    // set.
                    algId = 0;
                    break;
            }

            // The flag is combined with every identifier, including the zero from the default
            // case.
            algId |= HashingAlgorithmId.DisableDirectoryConfiguration;
            var algo = new HashingAlgorithm(algId);

            // A new hasher is created on each call and nothing is cached, so repeated calls redo
            // the hash.
            return algo.ComputeHash(_data);
        }

        //******************************************************************************************
        /// <summary>
        /// Returns fingerprint using specified hash algorithm - in a form of a string.
        /// </summary>
        /// <param name="algorithm">Specifies which hash algorithm shall be used.</param>
        /// <returns>Returns computed fingerprint using specified hash algorithm (in a form of a string).</returns>
        //******************************************************************************************
		public string ToString(SignatureHashAlgorithm algorithm) {
			// Defaults to the hex form, not Base-64, unlike the parameterless ToString.
			return ToString(algorithm, false);
		}

        //******************************************************************************************
        /// <summary>
        /// Returns fingerprint using specified hash algorithm - in a form of a string.
        /// </summary>
        /// <param name="algorithm">Specifies which hash algorithm shall be used.</param>
        /// <param name="base64">True for returning fingerprint in a base64 format, false for colon-separated hexa form.</param>
        /// <returns>Returns computed fingerprint using specified hash algorithm (in a form of a string).</returns>
        //******************************************************************************************
        public string ToString(SignatureHashAlgorithm algorithm, bool base64) {
            byte[] data = ToArray(algorithm);
			if (base64) {
                // Padding is stripped: a 20-byte SHA-1 hash encodes to 28 characters ending in one
                // '=', and 27 are returned.
                return Convert.ToBase64String(data).TrimEnd('=');
			}
            // BitConverter gives uppercase pairs joined by dashes, such as "AB-0F", which becomes
            // "ab:0f". A 16-byte MD5 hash thus yields 47 characters: 32 hex digits and 15 colons.
            return BitConverter.ToString(data).ToLower(CultureInfo.InvariantCulture).Replace('-', ':');
        }

		#endregion

    } // SshFingerprint
}
