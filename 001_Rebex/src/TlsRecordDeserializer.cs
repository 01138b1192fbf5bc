/// <summary>
/// Parses one record from the front of a byte buffer. It reads the five-byte header (type byte,
/// UInt16 version, UInt16 length) or reuses a header saved from an earlier partial read, returns
/// Pending while header or body bytes are missing, and otherwise passes exactly the declared body
/// on. With a reader, the body goes through the reader's cipher with header-based additional data
/// and a trailing tag; zero padding is then stripped and the last nonzero byte becomes the real
/// content type. The record then passes plaintext-size and empty-content checks, gets any following
/// bytes as remaining data, and advances the read counter unless it is ChangeCipherSpec.
/// </summary>
internal class TlsRecordDeserializer : IDeserializer {
	/// <summary>
	/// The error calls below embed these texts literally with a method prefix, so editing a
	/// constant alone does not change the reported message.
	/// </summary>
	public const string CipherTextMaxSizeMessage = "Tls cipher text max size exceeded. The length MUST NOT exceed 2 ^ 14 + 256 bytes.";
	public const string PlainTextMaxSizeMessage = "Tls plain text max size exceeded. The length MUST NOT exceed 16384 bytes.";
	public const string InnerPlainTextMaxSizeMessage = "Tls inner plain text max size exceeded. The length MUST NOT exceed  2 ^ 14 + 1  bytes.";
	public const string ZeroPaddingMessage = "Clear text contains only zero bytes (padding).";
	public const string UnknownContentTypeMessage = "Unknown record content type.";
	public const string EmptyHandshakeRecordMessage = "Handshake and alert protocols does not allow empty record.";

	private const byte ChangeCipherSpecContentType = 20;

	/// <summary>
	/// Result of body processing: the content bytes, the content type that applies to them (the
	/// inner type after decryption, the header type otherwise) and whether decryption took place.
	/// </summary>
	protected class DeserializedRecord {
		public DeserializedRecord(ByteSegment<byte> content, ContentType2 contentType, bool isDecrypted) {
			Content = content;
			ContentType = contentType;
			IsDecrypted = isDecrypted;
		}

		private ByteSegment<byte> content;
		public ByteSegment<byte> Content {
			get {
				return content;
			}

			private set {
				content = value;
			}
		}

		private ContentType2 contentType;
		public ContentType2 ContentType {
			get {
				return contentType;
			}

			private set {
				contentType = value;
			}
		}

		private bool isDecrypted;
		public bool IsDecrypted {
			get {
				return isDecrypted;
			}

			private set {
				isDecrypted = value;
			}
		}
	}

	/// <summary>
	/// A null counter throws. An empty buffer yields DeserializeRecordResult.Default without
	/// touching the counter. Any exception escaping the parse becomes an internal-error result
	/// instead of propagating.
	/// </summary>
	public Tls13Result<DeserializeRecordResult> Deserialize(ByteSegment<byte> recordBytes, Maybe<FragmentInfo> pendingHeader, Maybe<IHandshakeStream> reader, IReadRecordCounter readRecordCounter) {
		if (readRecordCounter == null) {
			throw new System.ArgumentNullException("readRecordCounter");
		}

		Tls13Result<DeserializeRecordResult> result;
		try {
			if (!recordBytes.IsEmpty) {
				result = ReadRecordCore(recordBytes, pendingHeader, reader, readRecordCounter);
			} else {
				result = (Tls13Result<DeserializeRecordResult>)DeserializeRecordResult.Default;
			}
		} catch (System.Exception ex) {
			result = (Tls13Result<DeserializeRecordResult>)Tls13Error.InternalErrorFromException((Maybe<System.Exception>)ex);
		}

		return result;
	}

	/// <summary>
	/// With a reader present the body goes to DecryptRecord. With none, the body is returned as it
	/// is, tagged with the header's content type and with IsDecrypted false.
	/// </summary>
	protected virtual Tls13Result<DeserializedRecord> ParseCipherRecord(ByteSegment<byte> cipherText, Maybe<IHandshakeStream> reader, IReadRecordCounter readCounter, ContentType2 contentType) {
		DecryptClosure closure = new DecryptClosure();
		closure.cipherText = cipherText;
		closure.readCounter = readCounter;
		closure.contentType = contentType;
		closure.owner = this;
		return reader.Match<Tls13Result<DeserializedRecord>>(new System.Func<IHandshakeStream, Tls13Result<DeserializedRecord>>(closure.DecryptWithReader), new System.Func<Tls13Result<DeserializedRecord>>(closure.FallbackRecord));
	}

	/// <summary>
	/// Captures the arguments for both Match branches, so either branch works on the same body,
	/// counter and type.
	/// </summary>
	private sealed class DecryptClosure {
		public TlsRecordDeserializer owner;
		public ByteSegment<byte> cipherText;
		public IReadRecordCounter readCounter;
		public ContentType2 contentType;
		public DecryptClosure() {
		}

		public Tls13Result<DeserializedRecord> DecryptWithReader(IHandshakeStream reader) {
			return owner.DecryptRecord(cipherText, reader, readCounter, contentType);
		}

		public Tls13Result<DeserializedRecord> FallbackRecord() {
			return (Tls13Result<DeserializedRecord>)new DeserializedRecord(cipherText, contentType, false);
		}
	}

	/// <summary>
	/// Produces the content and inner content type of a protected record. It fails with
	/// record-overflow, unexpected-message or bad-record-MAC results as the checks below decide.
	/// </summary>
	protected virtual Tls13Result<DeserializedRecord> DecryptRecord(ByteSegment<byte> cipherText, IHandshakeStream reader, IReadRecordCounter readCounter, ContentType2 contentType) {
		// ChangeCipherSpec bodies skip the cipher entirely, keep the header type and come back
		// with IsDecrypted false.
		if ((byte)contentType == ChangeCipherSpecContentType) {
			return (Tls13Result<DeserializedRecord>)new DeserializedRecord(cipherText, contentType, false);
		}

		// Additional data is built from the body length and the outer content type, which binds
		// the header to the authentication. Initialize must receive it before the cipher runs.
		AeadAdditionalData2 additionalData = RecordHeaderFactory.WriteHeader(cipherText.Count, contentType, reader.Flush());
		reader.Initialize(additionalData);
		// The tag is the last reader.Cipher bytes of the body and the ciphertext is everything
		// before them. For example, a 117-byte body with a 16-byte tag gives 101 ciphertext bytes
		// and a tag starting at offset 101.
		AeadAuthTag authTag = new AeadAuthTag(cipherText.Slice(cipherText.Count - (int)reader.Cipher), reader.Cipher);
		reader.SetAuthTag(authTag);
		// The reader receives the counter at its current value. The counter is advanced only at
		// the end of ReadRecordCore, after every check has passed.
		reader.UpdateCounter(readCounter);
		ByteSegment<byte> encrypted = cipherText.Slice(0, cipherText.Count - (int)reader.Cipher);
		// The in-place transform below works on plain, the ToArray result of the ciphertext part,
		// so the tag bytes are excluded from it.
		ByteSegment<byte> plain = encrypted.ToArray();
		try {
			((ICipherStream)reader).Encrypt(plain, plain);
		} catch (System.Exception ex) {
			// ThrowUnwrapped sees the exception first. When it returns, the failure is reported as
			// a bad-record-MAC error.
			TlsThrowHelper.ThrowUnwrapped(ex);
			return (Tls13Result<DeserializedRecord>)Tls13Error.BadRecordMacFromException((Maybe<System.Exception>)ex);
		}

		// The limit is one byte above the content limit to allow for the trailing content-type
		// byte. Padding zeros count toward it because this check runs before they are stripped.
		if (plain.Count > 16385) {
			return (Tls13Result<DeserializedRecord>)Tls13Error.RecordOverflowWithMessage("RecordDeserializer/DecryptRecord - Tls inner plain text max size exceeded. The length MUST NOT exceed  2 ^ 14 + 1  bytes.");
		}

		// Scans back over trailing zero padding to the last nonzero byte. For example, plain bytes
		// A B T 0 0 stop at index 2, so T becomes the content type and A B the content.
		int index = plain.Count - 1;
		while (index >= 0 && plain[index] == 0) {
			index = index - 1;
		}

		// A plaintext with no nonzero byte has no content type byte to read.
		if (index < 0) {
			return (Tls13Result<DeserializedRecord>)Tls13Error.UnexpectedMessageWithMessage("RecordDeserializer/DecryptRecord - Clear text contains only zero bytes (padding).");
		}

		ByteSegment<byte> innerPlainText = plain.Slice(0, index + 1);
		ContentType2 innerContentType = (ContentType2)innerPlainText[innerPlainText.Count - 1];
		Tls13Result<Unit> contentTypeCheck = CheckContentType(innerContentType);
		ByteSegment<byte> content = innerPlainText.Slice(0, innerPlainText.Count - 1);
		if (contentTypeCheck.HasError) {
			return (Tls13Result<DeserializedRecord>)contentTypeCheck.Error;
		}

		return (Tls13Result<DeserializedRecord>)new DeserializedRecord(content, innerContentType, true);
	}

	/// <summary>
	/// Caps the body length declared in the header at 16640 bytes. ReadRecordCore runs this before
	/// waiting for any body bytes, so an oversized length fails at once.
	/// </summary>
	protected virtual Tls13Result<Unit> CheckMaxCipherTextLength(ushort length) {
		if (length > 16640) {
			return (Tls13Result<Unit>)Tls13Error.RecordOverflowWithMessage("RecordDeserializer/CheckMaxCipherTextLength - Tls cipher text max size exceeded. The length MUST NOT exceed 2 ^ 14 + 256 bytes.");
		}

		return (Tls13Result<Unit>)Unit.Default;
	}

	/// <summary>
	/// Accepts only types that TlsValueHelper recognises. It checks both the outer header type and
	/// the decrypted inner type.
	/// </summary>
	protected virtual Tls13Result<Unit> CheckContentType(ContentType2 contentType) {
		if (TlsValueHelper.IsKnownContentType(contentType)) {
			return (Tls13Result<Unit>)Unit.Default;
		}

		return (Tls13Result<Unit>)Tls13Error.UnexpectedMessageWithMessage("RecordDeserializer/CheckContentType - Unknown record content type.");
	}

	/// <summary>
	/// Parses or reuses the header, waits until the full body is present, then runs the body
	/// through decryption and the checks below in a fixed order.
	/// </summary>
	private Tls13Result<DeserializeRecordResult> ReadRecordCore(ByteSegment<byte> recordBytes, Maybe<FragmentInfo> pendingHeader, Maybe<IHandshakeStream> reader, IReadRecordCounter readCounter) {
		ReadRecordClosure closure = new ReadRecordClosure();
		closure.readCounter = readCounter;
		closure.recordBytes = recordBytes;
		// Fewer than 5 bytes cannot hold a header. The result is Pending with all bytes returned
		// as remaining data, no saved header, and 0 missing bytes because the body length is still
		// unknown.
		if (closure.recordBytes.Count < 5) {
			DeserializeRecordResult incomplete = new DeserializeRecordResult(EndpointRole.Pending, ByteSegment<byte>.Empty, ByteSegment<byte>.Empty, closure.recordBytes, default(ContentType2), default(System.Nullable<bool>), Maybe<FragmentInfo>.None, 0);
			return (Tls13Result<DeserializeRecordResult>)incomplete;
		}

		// On the first look at this record the type is checked before the length, so an unknown
		// type byte fails even when the length is also out of range.
		if (!pendingHeader.HasValue) {
			ByteWriter headerReader = new ByteWriter(closure.recordBytes);
			ContentType2 contentType = (ContentType2)headerReader.ReadByte();
			Tls13Result<Unit> contentTypeCheck = CheckContentType(contentType);
			if (contentTypeCheck.HasError) {
				return (Tls13Result<DeserializeRecordResult>)contentTypeCheck.Error;
			}

			ProtocolVersion version = (ProtocolVersion)headerReader.ReadUInt16();
			ushort length = headerReader.ReadUInt16();
			Tls13Result<Unit> lengthCheck = CheckMaxCipherTextLength(length);
			if (lengthCheck.HasError) {
				return (Tls13Result<DeserializeRecordResult>)lengthCheck.Error;
			}

			closure.header = new FragmentInfo(contentType, version, length);
		} else {
			// A header saved from an earlier Pending result is reused without parsing or checking
			// it again.
			closure.header = pendingHeader.Value;
		}

		// The payload always starts at offset 5. Even when a pending header is passed in,
		// recordBytes must still begin with that record's five header bytes.
		closure.payload = closure.recordBytes.Slice(5);
		// When the body has not fully arrived, the Pending result keeps the whole buffer and saves
		// the header. For example, Size 300 with 120 payload bytes gives 180 missing bytes.
		if (closure.payload.Count < closure.header.Size) {
			int missingBytes = closure.header.Size - closure.payload.Count;
			DeserializeRecordResult partial = new DeserializeRecordResult(EndpointRole.Pending, ByteSegment<byte>.Empty, ByteSegment<byte>.Empty, closure.recordBytes, closure.header.Category, default(System.Nullable<bool>), (Maybe<FragmentInfo>)closure.header, missingBytes);
			return (Tls13Result<DeserializeRecordResult>)partial;
		}

		// Only the declared Size bytes are parsed. Any extra bytes belong to the next record and
		// are handled by SplitPayload.
		Tls13Result<DeserializedRecord> parsed = ParseCipherRecord(closure.payload.Slice(0, closure.header.Size), reader, closure.readCounter, closure.header.Category);
		// The step delegates are created once, cached in static fields and reused by later calls.
		// Each wraps a static method and captures no per-call state.
		if (maxPlainTextSizeCheck == null) {
			maxPlainTextSizeCheck = new System.Func<DeserializedRecord, Tls13Result<DeserializedRecord>>(CheckMaxPlainTextSizeStep);
		}

		if (deserializedContentPairSelector == null) {
			deserializedContentPairSelector = new System.Func<DeserializedRecord, DeserializedRecord, DeserializedContentPair<DeserializedRecord, DeserializedRecord>>(ToDeserializedContentPair);
		}

		// The size check comes first, limiting the content to 16384 bytes. The selector pairs the
		// parsed record with the checked one.
		Tls13Result<DeserializedContentPair<DeserializedRecord, DeserializedRecord>> sizeChecked = ObservableExtensions.SelectManyWithResult<DeserializedRecord, DeserializedRecord, DeserializedContentPair<DeserializedRecord, DeserializedRecord>>(parsed, maxPlainTextSizeCheck, deserializedContentPairSelector);
		if (contentRulesCheck == null) {
			contentRulesCheck = new System.Func<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, Tls13Result<DeserializedRecord>>(CheckContentRulesStep);
		}

		if (contentTypeCheckPairSelector == null) {
			contentTypeCheckPairSelector = new System.Func<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord, ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>>(ToContentTypeCheckPair);
		}

		// Content rules then run on the size-checked record and reject an empty Handshake or Alert
		// record.
		Tls13Result<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>> rulesChecked = ObservableExtensions.SelectManyWithResult<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord, ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>>(sizeChecked, contentRulesCheck, contentTypeCheckPairSelector);
		// SplitPayload attaches the bytes that follow the declared body as remaining data.
		Tls13Result<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>> withRemaining = ObservableExtensions.Select<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>>(rulesChecked, new System.Func<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>>(closure.SplitPayload));
		System.Func<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>, Tls13Result<DeserializeRecordResult>> buildResult = new System.Func<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>, Tls13Result<DeserializeRecordResult>>(closure.BuildResult);
		if (resultSelector == null) {
			resultSelector = new System.Func<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>, DeserializeRecordResult, DeserializeRecordResult>(SelectResult);
		}

		// BuildResult wraps the checked record as a Success result, and SelectResult passes it
		// through unchanged.
		Tls13Result<DeserializeRecordResult> built = ObservableExtensions.SelectManyWithResult<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>, DeserializeRecordResult, DeserializeRecordResult>(withRemaining, buildResult, resultSelector);
		// The read counter advances only here, at the end of the chain. A Pending record returns
		// earlier and leaves it untouched.
		return ObservableExtensions.Select<DeserializeRecordResult, DeserializeRecordResult>(built, new System.Func<DeserializeRecordResult, DeserializeRecordResult>(closure.IncrementReadCounter));
	}

	/// <summary>
	/// The Success result holds the record slice, the content, the bytes left after this record,
	/// the final content type and decryption flag, the header, and 0 missing bytes.
	/// </summary>
	private static Tls13Result<DeserializeRecordResult> CreateSuccessResult(DeserializedRecord record, FragmentInfo header, ByteSegment<byte> remainingData, ByteSegment<byte> recordData) {
		DeserializeRecordResult result = new DeserializeRecordResult(EndpointRole.Success, recordData, record.Content, remainingData, record.ContentType, new System.Nullable<bool>(record.IsDecrypted), (Maybe<FragmentInfo>)header, 0);
		return (Tls13Result<DeserializeRecordResult>)result;
	}

	/// <summary>
	/// An empty body is allowed for other types, but Handshake and Alert records must carry at
	/// least one byte.
	/// </summary>
	private static Tls13Result<DeserializedRecord> CheckContentRules(DeserializedRecord record) {
		ByteSegment<byte> content = record.Content;
		if (content.IsEmpty && (record.ContentType == ContentType2.Handshake || record.ContentType == ContentType2.Alert2)) {
			return (Tls13Result<DeserializedRecord>)Tls13Error.UnexpectedMessageWithMessage("RecordDeserializer/checkContentTypeAndContentRules - Handshake and alert protocols does not allow empty record.");
		}

		return (Tls13Result<DeserializedRecord>)record;
	}

	/// <summary>
	/// Applies to the content after the type byte and padding are removed, or to the raw body when
	/// nothing was decrypted.
	/// </summary>
	private static Tls13Result<DeserializedRecord> CheckMaxPlainTextSize(DeserializedRecord record) {
		ByteSegment<byte> content = record.Content;
		if (content.Count > 16384) {
			return (Tls13Result<DeserializedRecord>)Tls13Error.RecordOverflowWithMessage("RecordDeserializer/checkMaxPlainTextSize - Tls plain text max size exceeded. The length MUST NOT exceed 16384 bytes.");
		}

		return (Tls13Result<DeserializedRecord>)record;
	}

	public TlsRecordDeserializer() {
	}
	private static System.Func<DeserializedRecord, Tls13Result<DeserializedRecord>> maxPlainTextSizeCheck;
	private static Tls13Result<DeserializedRecord> CheckMaxPlainTextSizeStep(DeserializedRecord record) {
		return CheckMaxPlainTextSize(record);
	}

	private static System.Func<DeserializedRecord, DeserializedRecord, DeserializedContentPair<DeserializedRecord, DeserializedRecord>> deserializedContentPairSelector;
	private static DeserializedContentPair<DeserializedRecord, DeserializedRecord> ToDeserializedContentPair(DeserializedRecord parsed, DeserializedRecord sizeChecked) {
		return new DeserializedContentPair<DeserializedRecord, DeserializedRecord>(parsed, sizeChecked);
	}

	private static System.Func<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, Tls13Result<DeserializedRecord>> contentRulesCheck;
	/// <summary>
	/// Reads MaxSizeResult, the record returned by the size check.
	/// </summary>
	private static Tls13Result<DeserializedRecord> CheckContentRulesStep(DeserializedContentPair<DeserializedRecord, DeserializedRecord> pair) {
		return CheckContentRules(pair.MaxSizeResult);
	}

	private static System.Func<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord, ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>> contentTypeCheckPairSelector;
	private static ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord> ToContentTypeCheckPair(DeserializedContentPair<DeserializedRecord, DeserializedRecord> pair, DeserializedRecord rulesChecked) {
		return new ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>(pair, rulesChecked);
	}

	private static System.Func<RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>, DeserializeRecordResult, DeserializeRecordResult> resultSelector;
	private static DeserializeRecordResult SelectResult(RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>> pair, DeserializeRecordResult result) {
		return result;
	}

	/// <summary>
	/// Per-call state shared by SplitPayload, BuildResult and IncrementReadCounter: the header, the
	/// bytes after the header, the whole input and the counter.
	/// </summary>
	private sealed class ReadRecordClosure {
		public FragmentInfo header;
		public ByteSegment<byte> payload;
		public ByteSegment<byte> recordBytes;
		public IReadRecordCounter readCounter;
		public ReadRecordClosure() {
		}
		public RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>> SplitPayload(ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord> checkedRecord) {
			// Skips the body just processed. For example, Size 300 with 350 payload bytes leaves
			// 50 bytes as remaining data.
			return new RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>>(checkedRecord, payload.Slice(header.Size));
		}

		public Tls13Result<DeserializeRecordResult> BuildResult(RemainingDataPair<ContentTypeCheckPair<DeserializedContentPair<DeserializedRecord, DeserializedRecord>, DeserializedRecord>, ByteSegment<byte>> pair) {
			DeserializedRecord record = pair.Identifier5Part.ContentTypeResult;
			ByteSegment<byte> content = pair.Identifier5Part.ContentTypeResult.Content;
			// The record slice is the five header bytes plus as many bytes as the content holds,
			// counted from the start of recordBytes.
			return TlsRecordDeserializer.CreateSuccessResult(record, header, pair.RemainingData, recordBytes.Slice(0, 5 + content.Count));
		}

		public DeserializeRecordResult IncrementReadCounter(DeserializeRecordResult result) {
			// ChangeCipherSpec records are not counted, just as DecryptRecord passes them through
			// without using the counter.
			if ((byte)result.ContentType != ChangeCipherSpecContentType) {
				readCounter.NextSequenceNumber();
			}

			return result;
		}
	}
}
