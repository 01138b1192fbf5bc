/*
 * Holds how a remote command or channel ended: exit code, signal name, core-dump flag and error
 * message, filled in by the library and read through public getters.
 */
namespace Rebex.Net
{
    /// <summary>
    /// Represents result of the remote shell command or connection closing reason.
    /// </summary>
    public class SshChannelExitStatus
    {
        int exitCode;
        string signalName;
        bool coreDumped;
        string errorMessage;

        /// <summary>
        /// Gets the exit status.
        /// </summary>
        public long ExitCode
        {
            // The stored int holds the unsigned code's bits and is read back as unsigned, widened to long.
            get { return (uint)exitCode; }
        }


        /// <summary>
        /// Gets the signal name which caused termination of a process.
        /// </summary>
        public string SignalName
        {
            get { return signalName; }
        }


        /// <summary>
        /// Gets a value indicating whether a process created core dump.
        /// </summary>
        public bool CoreDumped
        {
            get { return coreDumped; }
        }


        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
        }


        #region internal use

        /// <summary>
        /// Only library code creates instances; until the setters run, the code is 0, the strings
        /// are null and the flag is false.
        /// </summary>
        internal SshChannelExitStatus()
        {
        }


        internal void SetExitCode(uint exitCode)
        {
            this.exitCode = (int)exitCode;
        }


        /// <summary>
        /// Sets all three details together, so each call replaces any earlier values, nulls
        /// included.
        /// </summary>
        internal void SetExitDetails(string signalName, bool coreDumped, string errorMessage)
        {
            this.signalName = signalName;
            this.coreDumped = coreDumped;
            this.errorMessage = errorMessage;
        }

        #endregion
    }
}
