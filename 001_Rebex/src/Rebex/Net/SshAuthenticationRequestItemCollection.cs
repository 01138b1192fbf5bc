/*
 * Wraps the prompts of one keyboard-interactive request in a collection that callers can read and
 * answer but not resize; it is built from parallel prompt and echo arrays and later turned into
 * the list of answers.
 */
namespace Rebex.Net
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a collection of <see cref="SshAuthenticationRequestItem"/> objects.
    /// </summary>
    [Serializable]
    public class SshAuthenticationRequestItemCollection :
        ReadOnlyCollection<SshAuthenticationRequestItem>
    {
        /// <summary>
        /// Items is the wrapped list, so AddItem can still grow it though the public view is
        /// read-only.
        /// </summary>
        internal SshAuthenticationRequestItemCollection()
            : base(new List<SshAuthenticationRequestItem>())
        {
        }

        internal SshAuthenticationRequestItemCollection(string[] prompt, bool[] echo)
            : this()
        {
            if (prompt == null)
                throw new ArgumentNullException("prompt", "Collection cannot be null.");
            if (echo == null)
                throw new ArgumentNullException("echo", "Collection cannot be null.");
            // Two prompts with one echo flag throw here, before any item is added; two empty
            // arrays give an empty collection.
            if (prompt.Length != echo.Length)
                throw new ArgumentException("Prompt and echo arrays must be of same size.");

            for (int i = 0; i < prompt.Length; i++)
                AddItem(new SshAuthenticationRequestItem(prompt[i], !echo[i]));
        }

        internal void AddItem(SshAuthenticationRequestItem item)
        {
            this.Items.Add(item);
        }

        internal string[] GetResponses()
        {
            string[] responses = new string[this.Count];
            for (int i = 0; i < this.Count; i++)
                responses[i] = (this[i].Response != null) ? this[i].Response : String.Empty;

            return responses;
        }
    }
}
