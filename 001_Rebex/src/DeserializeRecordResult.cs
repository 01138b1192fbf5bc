/// <summary>
/// Carries what was parsed from one record: its endpoint role, content and key byte segments,
/// fragment start, content type, an optional fragmented-handshake flag, fragment info and padding.
/// The constructor throws for EndpointRole.None and replaces a null extensions argument with
/// Maybe.None. Every setter is private, so after construction only MarkHandshakeFragmented changes
/// state. It works only for Handshake content and otherwise throws InvalidOperationException. It
/// sets the flag on the same instance and returns that instance. Default is one static instance
/// with the Pending role, empty segments and ApplicationData2 content.
/// </summary>
internal class DeserializeRecordResult
{
	public DeserializeRecordResult(
		EndpointRole type,
		ByteSegment<byte> contentBytes,
		ByteSegment<byte> contentKey,
		ByteSegment<byte> fragmentStart,
		ContentType2 contentType,
		bool? fragmentedHandshakeFlag,
		Maybe<FragmentInfo> extensions,
		int padding = 0)
	{
		if(type == EndpointRole.None)
			throw new System.ArgumentNullException("type");

		RecordType = type;
		ContentBytes = contentBytes;
		ContentKey = contentKey;
		FragmentStart = fragmentStart;
		ContentType = contentType;
		FragmentedHandshakeFlag = fragmentedHandshakeFlag;
		Padding = padding;
		Extensions = extensions ?? Maybe<FragmentInfo>.None;
	}

	public Maybe<FragmentInfo> Extensions { get; private set; }
	public int Padding { get; private set; }
	public bool? FragmentedHandshakeFlag { get; private set; }
	public bool IsKnownFragmentedHandshakeRecord { get; private set; }
	public EndpointRole RecordType { get; private set; }
	public ByteSegment<byte> ContentBytes { get; private set; }
	public ContentType2 ContentType { get; private set; }
	public ByteSegment<byte> ContentKey { get; private set; }
	public ByteSegment<byte> FragmentStart { get; private set; }
	public static DeserializeRecordResult Default { get; private set; } = new DeserializeRecordResult(EndpointRole.Pending, ByteSegment<byte>.Empty, ByteSegment<byte>.Empty, ByteSegment<byte>.Empty, ContentType2.ApplicationData2, null, Maybe<FragmentInfo>.None, 0);

	public DeserializeRecordResult MarkHandshakeFragmented()
	{
		if (this.ContentType != ContentType2.Handshake)
			throw new System.InvalidOperationException();
		this.IsKnownFragmentedHandshakeRecord = true;
		return this;
	}

	public override string ToString()
	{
		return string
			.Format(
				"DeserializeRecordResult - ContentType: {0}, FragmentStart: {1}, IsKnownFragmentedHandshakeRecord: {2}, Type: {3}",
				this.ContentType,
				this.FragmentStart,
				this.IsKnownFragmentedHandshakeRecord,
				this.RecordType);
	}
}
