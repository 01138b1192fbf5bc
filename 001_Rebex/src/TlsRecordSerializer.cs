/// <summary>
/// Splits outgoing data into fragments of at most 16384 bytes and writes each one as a record into
/// one pooled buffer. Without a MAC stream a fragment is written as a plain header plus body. With
/// one, the inner plaintext is the body followed by its content-type byte, encrypted under the
/// counter-derived nonce and header-based additional data. After each written fragment the write
/// counter advances, and the result carries the bytes plus the number of counter steps the call
/// took. Invalid arguments throw, while exceptions during writing become an internal-error result.
/// </summary>
internal class TlsRecordSerializer : IRecordSerializer {
	/// <summary>
	/// Record version used by the overload that takes no version argument.
	/// </summary>
	private const ushort DefaultRecordVersion = 771;
	/// <summary>
	/// Step delegates are cached in static fields on first use. IgnoreError discards error values
	/// in the per-fragment Switch.
	/// </summary>
	private static System.Func<ProtocolFragment, PlainTextPair<ProtocolFragment, ushort>> plainTextPairSelector;
	private static System.Func<PlainTextPair<ProtocolFragment, ushort>, Tls13Result<KeyMaterial>> keyMaterialSelector;
	private static System.Func<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial, InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>> innerPlainTextPairSelector;
	private static System.Action<Tls13Error> ignoreError;
	public TlsRecordSerializer() {
	}
	public Tls13Result<WrittenRecord> WriteRecord(ByteSegment<byte> rawData, ContentType2 contentType, Maybe<IMacStream> writer, Context writeRecordCounter) {
		return WriteRecord(rawData, contentType, (ProtocolVersion)DefaultRecordVersion, writer, writeRecordCounter);
	}

	/// <summary>
	/// These checks run outside the try, so they throw. Empty data is allowed only for
	/// ApplicationData2, and a zero version or a null counter is rejected.
	/// </summary>
	public Tls13Result<WrittenRecord> WriteRecord(ByteSegment<byte> rawData, ContentType2 contentType, ProtocolVersion protocolVersionForRecords, Maybe<IMacStream> writer, Context writeRecordCounter) {
		TlsValueHelper.ValidateContentType(contentType);
		if (rawData.IsEmpty && contentType != ContentType2.ApplicationData2) {
			throw new System.ArgumentException("rawData");
		}

		if ((ushort)protocolVersionForRecords == 0) {
			throw new System.ArgumentException("protocolVersionForRecords");
		}

		if (writeRecordCounter == null) {
			throw new System.ArgumentNullException("writeRecordCounter");
		}

		Tls13Result<WrittenRecord> result;
		try {
			result = WriteRecordCore(rawData, contentType, writer, writeRecordCounter, protocolVersionForRecords);
		} catch (System.Exception ex) {
			result = (Tls13Result<WrittenRecord>)Tls13Error.InternalErrorFromException((Maybe<System.Exception>)ex);
		}

		return result;
	}

	/// <summary>
	/// Writes every fragment into one rented buffer. The closure holds state shared by the loop and
	/// the final projection, and a new completion closure for each fragment captures that
	/// fragment's input.
	/// </summary>
	protected virtual Tls13Result<WrittenRecord> WriteRecordCore(ByteSegment<byte> data, ContentType2 contentType, Maybe<IMacStream> writer, Context writeCounter, ProtocolVersion version) {
		System.Func<InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>, Tls13Result<ByteWriter>> encryptStep = null;
		System.Action<WriteResult> advanceWriteCounter = null;
		WriteClosure closure = new WriteClosure();
		closure.writeCounterSource = writer;
		closure.writeCounter = writeCounter;
		closure.owner = this;
		// Sizes the buffer for one chunk more than the number of full 16384-byte pieces, each
		// allowed a 16640-byte body and a 5-byte header. For example, 20000 bytes give 2 chunks
		// and 2*16640 + 2*5 = 33290 bytes for fragments of 16384 and 3616 bytes.
		int chunkCount = data.Count / 16384 + 1;
		int bufferSize = chunkCount * 16640 + chunkCount * 5;
		closure.buffer = BufferPool<byte>.Shared.Rent(bufferSize);
		closure.writer = new ByteWriter(closure.buffer);
		Tls13Result<WriteResult> result = CreateInitialResult(data, closure.writer);
		// Counter value before any fragment is written. BuildWrittenRecord subtracts it to find
		// how many steps this call took.
		closure.startSequence = closure.writeCounter.SequenceNumber;
		// Loops while the previous step produced a value and input remains. An empty input skips
		// the body, so no record is written and the writer stays at position 0.
		while (result.HasValue && !result.Value.Data.IsEmpty) {
			WriteCompletionClosure completion = new WriteCompletionClosure();
			completion.closure = closure;
			completion.plainData = result.Value.Data;
			// Each fragment takes at most the first 16384 bytes of the input that is left.
			Tls13Result<ProtocolFragment> fragment = CreateFragment(completion.plainData, contentType, version);
			if (plainTextPairSelector == null) {
				plainTextPairSelector = new System.Func<ProtocolFragment, PlainTextPair<ProtocolFragment, ushort>>(ToPlainTextPair);
			}

			Tls13Result<PlainTextPair<ProtocolFragment, ushort>> plainText = ObservableExtensions.Select<ProtocolFragment, PlainTextPair<ProtocolFragment, ushort>>(fragment, plainTextPairSelector);
			if (keyMaterialSelector == null) {
				keyMaterialSelector = new System.Func<PlainTextPair<ProtocolFragment, ushort>, Tls13Result<KeyMaterial>>(ToKeyMaterialResult);
			}

			if (innerPlainTextPairSelector == null) {
				innerPlainTextPairSelector = new System.Func<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial, InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>>(ToInnerPlainTextPair);
			}

			Tls13Result<InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>> innerPlainText = ObservableExtensions.SelectManyWithResult<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial, InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>>(plainText, keyMaterialSelector, innerPlainTextPairSelector);
			if (encryptStep == null) {
				encryptStep = new System.Func<InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>, Tls13Result<ByteWriter>>(closure.EncryptStep);
			}

			// EncryptStep writes the fragment as plain or encrypted, and SliceResult produces the
			// input still to send, so the next pass starts after this fragment.
			result = ObservableExtensions.SelectManyWithResult<InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>, ByteWriter, WriteResult>(innerPlainText, encryptStep, new System.Func<InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>, ByteWriter, WriteResult>(completion.SliceResult));
			if (ignoreError == null) {
				ignoreError = new System.Action<Tls13Error>(IgnoreError);
			}

			if (advanceWriteCounter == null) {
				advanceWriteCounter = new System.Action<WriteResult>(closure.AdvanceWriteCounter);
			}

			// On success the write counter advances once for this fragment. On error nothing
			// happens here, and the loop condition stops with the error as the result.
			result.Switch(ignoreError, advanceWriteCounter);
		}

		// BuildWrittenRecord turns the final state into the written bytes and the number of
		// counter steps.
		return ObservableExtensions.Select<WriteResult, WrittenRecord>(result, new System.Func<WriteResult, WrittenRecord>(closure.BuildWrittenRecord));
	}

	protected class WriteResult {
		public WriteResult(ByteSegment<byte> data, ByteWriter writer) {
			Data = data;
			Writer = writer;
		}

		private ByteSegment<byte> data;
		public ByteSegment<byte> Data {
			get {
				return data;
			}

			private set {
				data = value;
			}
		}

		private ByteWriter writer;
		public ByteWriter Writer {
			get {
				return writer;
			}

			private set {
				writer = value;
			}
		}
	}

	/// <summary>
	/// State shared across the fragment loop: the rented buffer and its writer, the starting
	/// counter value, the optional MAC stream and the counter.
	/// </summary>
	private sealed class WriteClosure {
		public byte[] buffer;
		public ByteWriter writer;
		public ulong startSequence;
		public TlsRecordSerializer owner;
		public Maybe<IMacStream> writeCounterSource;
		public Context writeCounter;
		public WriteClosure() {
		}
		public Tls13Result<ByteWriter> EncryptStep(InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial> pair) {
			return owner.WriteFragment(pair.TransparentIdentifier0Part.TlsPlainText, pair.TlsInnerPlainText, writeCounterSource, writeCounter, writer);
		}

		public void AdvanceWriteCounter(WriteResult result) {
			writeCounter.NextSequenceNumber();
		}

		public WrittenRecord BuildWrittenRecord(WriteResult result) {
			ByteSegment<byte> data;
			// If the writer has grown past the rented buffer, the bytes come from its ToByteArray.
			// Otherwise the output is a slice of the rented buffer up to the writer position and
			// shares that buffer.
			if (writer.Position > buffer.Length) {
				data = (ByteSegment<byte>)writer.ToByteArray();
			} else {
				data = ArrayExtensions.SliceRange<byte>(buffer, 0, writer.Position);
			}

			// Counter steps taken during this call. For example, a counter at 7 before and 10
			// after gives 3.
			ulong sequence = writeCounter.SequenceNumber - startSequence;
			return new WrittenRecord(data, sequence);
		}
	}

	private sealed class WriteCompletionClosure {
		public WriteClosure closure;
		public ByteSegment<byte> plainData;
		public WriteCompletionClosure() {
		}
		public WriteResult SliceResult(InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial> pair, ByteWriter writer) {
			// The remaining input is everything after the fragment's Length bytes. For example,
			// 20000 bytes leave 3616 after the first fragment.
			return new WriteResult(plainData.Slice(pair.TransparentIdentifier0Part.UsedPlainTextBytes), closure.writer);
		}
	}

	private sealed class EncryptClosure {
		public TlsRecordSerializer owner;
		public ProtocolFragment plainHeader;
		public KeyMaterial header;
		public Context context;
		public ByteWriter writer;
		public EncryptClosure() {
		}
		public Tls13Result<ByteWriter> WriteEncrypted(IMacStream macStream) {
			return owner.WriteEncryptedFragment(header, macStream, context, writer);
		}

		public Tls13Result<ByteWriter> WritePlain() {
			return owner.WritePlainFragment(plainHeader, writer);
		}
	}

	protected virtual Tls13Result<ByteWriter> WriteRecordHeader(ByteWriter writer, ContentType2 contentType, ProtocolVersion version) {
		writer.WriteByte((byte)contentType);
		writer.WriteUInt16((ushort)version);
		return (Tls13Result<ByteWriter>)writer;
	}

	/// <summary>
	/// Takes the encrypted path when a MAC stream is present and the plain path otherwise.
	/// </summary>
	private Tls13Result<ByteWriter> WriteFragment(ProtocolFragment plainHeader, KeyMaterial header, Maybe<IMacStream> macStream, Context context, ByteWriter writer) {
		EncryptClosure closure = new EncryptClosure();
		closure.plainHeader = plainHeader;
		closure.header = header;
		closure.context = context;
		closure.writer = writer;
		closure.owner = this;
		return macStream.Match<Tls13Result<ByteWriter>>(new System.Func<IMacStream, Tls13Result<ByteWriter>>(closure.WriteEncrypted), new System.Func<Tls13Result<ByteWriter>>(closure.WritePlain));
	}

	/// <summary>
	/// A plain record is a header with the fragment's own type and version, followed by its length
	/// and body.
	/// </summary>
	private Tls13Result<ByteWriter> WritePlainFragment(ProtocolFragment fragment, ByteWriter writer) {
		WriteRecordHeader(writer, fragment.Kind, fragment.Version);
		writer.WriteUInt16(fragment.Length);
		ByteWriterExtensions.WriteBytes(writer, fragment.Body);
		return (Tls13Result<ByteWriter>)writer;
	}

	/// <summary>
	/// The inner plaintext is the content followed by one content-type byte, with no padding. It is
	/// encrypted in place in a pooled buffer, which is released after being copied to the writer.
	/// </summary>
	private Tls13Result<ByteWriter> WriteEncryptedFragment(KeyMaterial keyMaterial, IMacStream macStream, Context context, ByteWriter writer) {
		ByteSegment<byte> content = keyMaterial.First;
		int innerLength = content.Count + 1;
		ByteSegment<byte> innerPlainText = ArrayExtensions.SliceRange<byte>(BufferPool<byte>.Shared.Rent(innerLength), 0, innerLength);
		ByteWriter innerWriter = new ByteWriter(innerPlainText);
		ByteWriterExtensions.WriteBytes(innerWriter, keyMaterial.First);
		innerWriter.WriteByte((byte)keyMaterial.Kind);
		// The nonce is set from the write counter before Initialize. The counter itself advances
		// only after the fragment is written, back in the loop.
		macStream.SetNonce(context);
		// The record length covers the inner plaintext plus the tag, whose length is
		// macStream.Cipher. For example, 100 content bytes and a 16-byte tag give 101 + 16 = 117,
		// or 122 bytes with the header.
		int recordLength = innerPlainText.Count + (int)macStream.Cipher;
		// The additional data uses ApplicationData2 and recordLength, the same values as the
		// header written below. DecryptRecord rebuilds it in the same way from the outer type and
		// body length.
		AeadAdditionalData2 additionalData = RecordHeaderFactory.WriteHeader(recordLength, ContentType2.ApplicationData2, macStream.Flush());
		macStream.Initialize(additionalData);
		((ICipherStream)macStream).Encrypt(innerPlainText, innerPlainText);
		// The outer header always carries ApplicationData2 and ProtocolVersion.Tls12, whatever
		// version was passed. The real type travels inside the encrypted inner plaintext.
		WriteRecordHeader(writer, ContentType2.ApplicationData2, ProtocolVersion.Tls12);
		writer.WriteUInt16((ushort)recordLength);
		ByteWriterExtensions.WriteBytes(writer, innerPlainText);
		// The tag follows the ciphertext, which is where DecryptRecord reads it as the last Cipher
		// bytes.
		ByteWriterExtensions.WriteBytes(writer, (ByteSegment<byte>)macStream.GetAuthTag());
		ByteBufferExtensions.ReleaseChunk(innerPlainText);
		return (Tls13Result<ByteWriter>)writer;
	}

	private static Tls13Result<WriteResult> CreateInitialResult(ByteSegment<byte> data, ByteWriter writer) {
		return ObservableExtensions.ToDeferred<WriteResult>(new WriteResult(data, writer));
	}

	/// <summary>
	/// Sets the fragment body as First and its type as Kind, which WriteEncryptedFragment reads
	/// back.
	/// </summary>
	private static Tls13Result<KeyMaterial> ToKeyMaterial(ProtocolFragment fragment) {
		return (Tls13Result<KeyMaterial>)new KeyMaterial(fragment.Body, fragment.Kind, ByteSegment<byte>.Empty);
	}

	private static Tls13Result<ProtocolFragment> CreateFragment(ByteSegment<byte> data, ContentType2 contentType, ProtocolVersion version) {
		int size = System.Math.Min(data.Count, 16384);
		ProtocolFragment fragment = new ProtocolFragment(contentType, data.Slice(0, size), version);
		return (Tls13Result<ProtocolFragment>)fragment;
	}

	private static PlainTextPair<ProtocolFragment, ushort> ToPlainTextPair(ProtocolFragment fragment) {
		return new PlainTextPair<ProtocolFragment, ushort>(fragment, fragment.Length);
	}

	private static Tls13Result<KeyMaterial> ToKeyMaterialResult(PlainTextPair<ProtocolFragment, ushort> pair) {
		return ToKeyMaterial(pair.TlsPlainText);
	}

	private static InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial> ToInnerPlainTextPair(PlainTextPair<ProtocolFragment, ushort> pair, KeyMaterial keyMaterial) {
		return new InnerPlainTextPair<PlainTextPair<ProtocolFragment, ushort>, KeyMaterial>(pair, keyMaterial);
	}

	private static void IgnoreError(Tls13Error error) {
	}
}
