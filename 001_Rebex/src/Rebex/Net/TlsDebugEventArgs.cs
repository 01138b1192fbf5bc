/*
 * Carries TLS debug event data and defines the record types that serialize themselves. A Fragment
 * subclass reports its serialized size through Length and writes exactly that many bytes through
 * WriteTo. GetBytes joins the two into one array, and the debug event arguments use it to capture
 * a record's raw bytes. Alert stores a level byte and a description byte, and decides from that
 * pair whether the alert ends the connection.
 */
namespace Rebex.Net
{
    /// <exclude/>
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Obsolete("TlsDebug event API has been deprecated and will be removed. Use LogWriter instead.", false)]
    public class TlsDebugEventArgs : System.EventArgs
    {
        private TlsDebugEventType _type;
        public TlsDebugEventType Type { get { return this._type; } }
        /// <summary>
        /// The group is the upper 16 bits of the event type's value: for example, a type of
        /// 0x00030005 yields group 3.
        /// </summary>
        public TlsDebugEventGroup Group { get { return (TlsDebugEventGroup)((int)this._type >> 16); } }
        private TlsDebugEventSource _source;
        public TlsDebugEventSource Source { get { return this._source; } }
        private TlsDebugLevel _level;
        public TlsDebugLevel Level { get { return this._level; } }
        private byte[] _rawData;
        /// <summary>
        /// Returns the stored array itself, so a caller that changes it changes this event's data;
        /// it is null when the event was built without data.
        /// </summary>
        public byte[] GetRawData() { return this._rawData; }
        /// <summary>
        /// Initializes a new instance of the <see cref="TlsDebugEventArgs"/> class.
        /// </summary>
        public TlsDebugEventArgs(TlsDebugEventType type, TlsDebugEventSource source, TlsDebugLevel level)
        {
            this._type = type;
            this._source = source;
            this._level = level;
            // No payload was given, so GetRawData reports null for this event.
            this._rawData = null;
        }
        internal TlsDebugEventArgs(TlsDebugEventType type, TlsDebugEventSource source, TlsDebugLevel level, Fragment fragment)
        {
            _type = type;
            _source = source;
            _level = level;
            // Captures a snapshot by serializing the record into a new array of its own Length.
            _rawData = fragment.GetBytes();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="TlsDebugEventArgs"/> class.
        /// </summary>
        public TlsDebugEventArgs(TlsDebugEventType type, TlsDebugEventSource source, TlsDebugLevel level, byte[] buffer, int offset, int count)
        {
            this._type = type;
            this._source = source;
            this._level = level;
            // Copies only the requested slice, so later changes to the caller's buffer do not
            // affect the event; an out-of-range offset or count makes Array.Copy throw.
            this._rawData = new byte[count];
            System.Array.Copy(buffer, offset, this._rawData, 0, count);
        }
    }
    /// <summary>
    /// Represents a single TLS record.
    /// </summary>
    [System.Serializable]
    internal abstract class Fragment
    {
        // content type
        private TlsContentType _contentType;
        public TlsContentType ContentType { get { return _contentType; } }

        // serialized length
        public abstract int Length { get; }
        // convert to memory block
        public abstract void WriteTo(byte[] buffer, int offset);
        /// <summary>
        /// Allocates exactly Length bytes and lets the subclass fill them from index 0, so every
        /// subclass must write no more than its reported Length.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] data = new byte[Length];
            WriteTo(data, 0);
            return data;
        }

        // create fragment
        public Fragment(TlsContentType contentType)
        {
            _contentType = contentType;
        }
    }
    /// <summary>
    /// Represents alert fragment.
    /// </summary>
    [System.Serializable]
    internal class Alert : Fragment
    {
        // alert level
        private byte _level;
        public byte Level { get { return _level; } }

        // alert type
        private byte _description;
        public byte Description { get { return _description; } }

        /// <summary>
        /// Only level 1 combined with one of the listed description codes counts as non-fatal; any
        /// other level, or level 1 with an unlisted code, is fatal.
        /// </summary>
        public bool IsFatal
        {
            get
            {
                switch (_level)
                {
                    case 1:
                        switch (_description)
                        {
                            case 0:
                            case 42:
                            case 43:
                            case 44:
                            case 45:
                            case 46:
                            case 51:
                            case 90:
                            case 100:
                                return false;
                        }
                        break;
                }
                return true;
            }
        }
        /// <summary>
        /// Looks at the description only, so a description of 0 counts as close notify whatever the
        /// level byte holds.
        /// </summary>
        public bool IsCloseNotify { get { return _description == 0; } }

        public Alert(byte level, byte description)
            : base(TlsContentType.Alert)
        {
            _level = level;
            _description = description;
        }

        public override int Length
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// Level is written first and description second, which matches the fixed two-byte Length.
        /// </summary>
        public override void WriteTo(byte[] buffer, int offset)
        {
            buffer[offset] = _level;
            buffer[offset + 1] = _description;
        }
    }
}
