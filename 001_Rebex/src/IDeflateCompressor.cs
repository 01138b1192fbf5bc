/// <summary>
/// Compressor that also reports whether it supports flushing in mid-stream.
/// </summary>
internal interface IDeflateCompressor : Rebex.IO.Compression.ICompressor {
    bool SupportsFlush {
        get;
    }

}
