/// <summary>
/// Keeps separate read and write record counts starting at zero. Each Next call increments first
/// and returns the new value, so the first record gets 1, and it throws Tls13Exception at
/// ulong.MaxValue instead of wrapping. Explicit interface members route Context and IRecordState to
/// the write count, and IReadRecordCounter and IRecordCounter to the read count.
/// </summary>
internal class RecordCounters : IReadRecordCounter, IRecordCounter, Context, IRecordState {
	private ulong readCount;

	private ulong writeCount;

	public RecordCounters() {
		readCount = 0ul;
		writeCount = 0ul;
	}

	public ulong ReadCount {
		get {
			return readCount;
		}
	}

	public ulong WriteCount {
		get {
			return writeCount;
		}
	}

	public ulong NextReadSequence() {
		if (readCount == ulong.MaxValue) {
			throw new Tls13Exception("TLS 1.3 Record counter overflow.");
		}

		readCount = readCount + 1ul;
		return readCount;
	}

	public ulong NextWriteSequence() {
		if (writeCount == ulong.MaxValue) {
			throw new Tls13Exception("TLS 1.3 Record counter overflow.");
		}

		writeCount = writeCount + 1ul;
		return writeCount;
	}

	ulong IRecordState.SequenceNumber {
		get {
			return writeCount;
		}
	}

	ulong IRecordCounter.SequenceNumber {
		get {
			return readCount;
		}
	}

	ulong Context.NextSequenceNumber() {
		return NextWriteSequence();
	}

	ulong IReadRecordCounter.NextSequenceNumber() {
		return NextReadSequence();
	}

	public override string ToString() {
		return string.Format("ReadRecordsCount: {0}, WriteRecordsCount: {1}", (object)ReadCount, (object)WriteCount);
	}
}
