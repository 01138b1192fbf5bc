/// <summary>
/// Holds the bytes produced by one serializer call together with how far the write counter advanced
/// during it.
/// </summary>
internal class WrittenRecord {
	private ByteSegment<byte> data;
	private ulong sequence;
	public WrittenRecord(ByteSegment<byte> data, ulong sequence) {
		Data = data;
		Sequence = sequence;
	}

	public ByteSegment<byte> Data {
		get {
			return data;
		}

		private set {
			data = value;
		}
	}

	public ulong Sequence {
		get {
			return sequence;
		}

		private set {
			sequence = value;
		}
	}
}
