/*
 * Defines the exception for failed proxied or direct connections. It keeps its detailed status and
 * an operating-system error code in the exception's Data dictionary rather than in fields. Each
 * time Status is set, it is also mapped onto the coarser status of the NetworkSessionException
 * base, so both views stay in step. The constructors that take a SocketException get the message
 * and code through SocketErrorHelper, and the public one also picks the status from that code.
 */
namespace Rebex.Net
{
    using System;
    using System.Net.Sockets;
    using System.Runtime.Serialization;

    [Serializable]
    public class ProxySocketException : NetworkSessionException
    {
        private const string ProxyStatusKey = "ProxyStatus";
        private const string ErrorCodeKey = "ErrorCode";

        /// <summary>
        /// Adds nothing to the base deserializing constructor, because Status and ErrorCode have no
        /// fields of their own and are always read from Data.
        /// </summary>
        protected ProxySocketException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ProxySocketException(string message, ProxySocketExceptionStatus status) : base(message)
        {
            // Assigning through the property rather than Data directly also updates the base
            // status through UpdateBaseStatus.
            Status = status;
        }

        public ProxySocketException(string message, ProxySocketExceptionStatus status, Exception innerException) : base(message, innerException)
        {
            Status = status;
        }

        /// <summary>
        /// The status is chosen from the numeric code by GetStatusFromSocketError. For example, a
        /// code of 0x2745 gives ConnectionClosed, which UpdateBaseStatus then turns into the base
        /// ConnectionClosed.
        /// </summary>
        public ProxySocketException(SocketException e) : this(SocketErrorHelper.GetErrorMessage(e), GetStatusFromSocketError(e), e)
        {
            ErrorCode = SocketErrorHelper.GetErrorCode(e);
        }

        /// <summary>
        /// Lets callers inside the library supply the status themselves instead of the code-based
        /// mapping, while the message and code are still taken from the socket error.
        /// </summary>
        internal ProxySocketException(SocketException error, ProxySocketExceptionStatus status) : this(SocketErrorHelper.GetErrorMessage(error), status, error)
        {
            ErrorCode = SocketErrorHelper.GetErrorCode(error);
        }

        /// <summary>
        /// Only a few specific codes get a dedicated status. Any other code, including 0, falls
        /// through to the generic SocketError.
        /// </summary>
        private static ProxySocketExceptionStatus GetStatusFromSocketError(SocketException error)
        {
            switch (SocketErrorHelper.GetErrorCode(error))
            {
                // These five distinct codes all count as a connect failure.
                case 0x2743:
                case 0x274c:
                case 0x274d:
                case 0x2750:
                case 0x2751:
                    return ProxySocketExceptionStatus.ConnectFailure;

                case 0x2745:
                    return ProxySocketExceptionStatus.ConnectionClosed;

                case 0x2749:
                    return ProxySocketExceptionStatus.NotConnected;
            }
            return ProxySocketExceptionStatus.SocketError;
        }

        public static string GetSocketExceptionMessage(SocketException error)
        {
            return SocketErrorHelper.GetErrorMessage(error);
        }

        /// <summary>
        /// Projects the detailed status onto the base class's smaller set, and several detailed
        /// values collapse into one. For example, NotConnected becomes ConnectFailure and
        /// SendRetryTimeout becomes Timeout. The Status setter calls this after every change.
        /// </summary>
        private void UpdateBaseStatus()
        {
            switch (Status)
            {
                case ProxySocketExceptionStatus.ConnectFailure:
                case ProxySocketExceptionStatus.NotConnected:
                    base.Status = NetworkSessionExceptionStatus.ConnectFailure;
                    break;

                case ProxySocketExceptionStatus.ConnectionClosed:
                    base.Status = NetworkSessionExceptionStatus.ConnectionClosed;
                    break;

                case ProxySocketExceptionStatus.SocketError:
                    base.Status = NetworkSessionExceptionStatus.SocketError;
                    break;

                case ProxySocketExceptionStatus.NameResolutionFailure:
                case ProxySocketExceptionStatus.ProxyNameResolutionFailure:
                    base.Status = NetworkSessionExceptionStatus.NameResolutionFailure;
                    break;

                case ProxySocketExceptionStatus.ProtocolError:
                    base.Status = NetworkSessionExceptionStatus.ProtocolError;
                    break;

                case ProxySocketExceptionStatus.ReceiveFailure:
                case ProxySocketExceptionStatus.ServerProtocolViolation:
                    base.Status = NetworkSessionExceptionStatus.ServerProtocolViolation;
                    break;

                case ProxySocketExceptionStatus.UnclassifiableError:
                    base.Status = NetworkSessionExceptionStatus.UnclassifiableError;
                    break;

                case ProxySocketExceptionStatus.AsyncError:
                    base.Status = NetworkSessionExceptionStatus.AsyncError;
                    break;

                case ProxySocketExceptionStatus.SendRetryTimeout:
                    base.Status = NetworkSessionExceptionStatus.Timeout;
                    break;

                // Any value not listed, such as a number outside the enum, reports
                // UnclassifiableError.
                default:
                    base.Status = NetworkSessionExceptionStatus.UnclassifiableError;
                    break;
            }
        }

        public ProxySocketExceptionStatus Status
        {
            get
            {
                // When the key is missing or holds another type, the 'is' test fails and the
                // getter returns UnclassifiableError instead of throwing on the cast.
                object obj2 = Data[ProxyStatusKey];
                if (obj2 is ProxySocketExceptionStatus)
                {
                    return (ProxySocketExceptionStatus) obj2;
                }
                return ProxySocketExceptionStatus.UnclassifiableError;
            }
            set
            {
                // The value must be stored first, because UpdateBaseStatus reads it back through
                // the getter.
                Data[ProxyStatusKey] = value;
                UpdateBaseStatus();
            }
        }

        public int ErrorCode
        {
            get
            {
                // Gives 0 when no code was recorded, as happens with the constructors that take
                // only a message and a status.
                object obj2 = Data[ErrorCodeKey];
                if (obj2 is int)
                {
                    return (int) obj2;
                }
                return 0;
            }
            set
            {
                Data[ErrorCodeKey] = value;
            }
        }
    }
}
