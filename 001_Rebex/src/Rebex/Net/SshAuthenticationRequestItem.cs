/*
 * Holds one keyboard-interactive prompt: its server text and secrecy are fixed when the library
 * creates it, and only the response can be changed by the caller.
 */
namespace Rebex.Net
{
    using System;

    /// <summary>
    /// Represents one authentication prompt within keyboard interactive
    /// authentication request.
    /// </summary>
    /// <remarks>
    /// One authentication request can contain multiple prompts (see
    /// <see cref="SshAuthenticationRequestItemCollection"/>.
    /// </remarks>
    [Serializable]
    public class SshAuthenticationRequestItem
    {
        internal SshAuthenticationRequestItem(string prompt, bool isSecret)
        {
            _prompt = prompt;
            _isSecret = isSecret;
        }

        /// <summary>
        /// The Serializable attribute covers all three fields, so a serialized item also carries
        /// its response.
        /// </summary>
        string _prompt;

        /// <summary>
        /// Gets server-supplied prompt to present before response.
        /// </summary>
        public string Prompt
        {
            get { return _prompt; }
        }


        /// <summary>
        /// Stays null until the caller answers; the owning collection sends null as an empty
        /// string.
        /// </summary>
        string _response;

        /// <summary>
        /// Gets or sets the response to the server's prompt.
        /// </summary>
        public string Response
        {
            get { return _response; }
            set { _response = value; }
        }


        /// <summary>
        /// Set by the collection to the inverse of the server's echo flag.
        /// </summary>
        bool _isSecret;

        /// <summary>
        /// Gets a value indicate whether the member of the collection can be displayed on the screen.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the response must not be echoed while the user is typing it; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSecret
        {
            get { return _isSecret; }
        }
    }
}
