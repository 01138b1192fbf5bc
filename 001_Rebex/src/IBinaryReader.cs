/// <summary>
/// Reader of binary fields that exposes the remaining Available byte count and a settable Offset.
/// It has typed reads for integers, booleans, strings, string lists, blobs and segments, and Skip
/// to pass over bytes.
/// </summary>
internal interface IBinaryReader : System.IDisposable {
    int Available {
        get;
    }
    int Offset {
        get;
        set;
    }
    void Skip(int count);
    byte ReadByte();
    void ReadBytesInto(byte[] buffer, int offset, int count);
    byte[] ReadBytes(int count);
    byte[] ReadRemainingBytes();
    bool ReadBoolean();
    long ReadInt64();
    ulong ReadUInt64();
    int ReadInt32();
    uint ReadUInt32();
    short ReadInt16();
    ushort ReadUInt16();
    byte[] ReadByteArray();
    string ReadString();
    string ReadUtf8String();
    string[] ReadStringList();
    byte[] ReadBlob();
    string ReadAsciiString();
    ByteSegment<byte> ReadSegment();
}
