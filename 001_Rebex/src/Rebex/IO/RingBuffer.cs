/*
 * Stores bytes in a fixed-size circular array. Each read or write takes a single lock and copies
 * in at most two chunks, one up to the end of the array and one from index 0.
 */
using System;

namespace Rebex.IO
{
	internal class RingBuffer
	{
		private readonly object syncRoot;
		private readonly byte[] buffer;
		private readonly int capacity;
		private int readPosition;
		private int count;
		public RingBuffer(int size)
		{
			syncRoot = new object();
			buffer = new byte[size];
			capacity = size;
		}
		/// <summary>
		/// Only the indices are reset; the stored bytes are left in place and are overwritten by
		/// later writes.
		/// </summary>
		public void Reset()
		{
			count = (readPosition = 0);
		}
		public int Capacity
		{
			get
			{
				return capacity;
			}
		}
		public int FreeSpace
		{
			get
			{
				return capacity - count;
			}
		}
		public int Filled
		{
			get
			{
				return count;
			}
		}
		/// <summary>
		/// Returns fewer bytes than requested when fewer are stored. For example, with capacity 8,
		/// readPosition 6, count 4 and a request for 4, bytes 6 and 7 are copied first, then bytes
		/// 0 and 1, leaving readPosition 2 and count 0.
		/// </summary>
		public int Read(byte[] target, int offset, int length)
		{
			ArgumentValidation.CheckBufferRange(target, offset, length);
			if (length == 0)
				return 0;
			lock (syncRoot)
			{
				int available = Math.Min(length, count);
				length = available;
				int num = available;
				while (length > 0)
				{
					int chunk = Math.Min(length, capacity - readPosition);
					Array.Copy(buffer, readPosition, target, offset, chunk);
					offset += chunk;
					length -= chunk;
					readPosition = (readPosition + chunk) % capacity;
					count -= chunk;
				}
				return num;
			}
		}
		public void Write(byte[] source, int offset, int length)
		{
			ArgumentValidation.CheckBufferRange(source, offset, length);
			if (length == 0)
				return;
			lock (syncRoot)
			{
				// A write is all or nothing: if the data does not fit, nothing is stored.
				if (length > this.FreeSpace)
					throw new InvalidOperationException("Not enough space in the buffer.");
				// The write index is the slot just past the last stored byte, wrapped around the
				// capacity.
				int num = (readPosition + count) % buffer.Length;
				while (length > 0)
				{
					int chunk = Math.Min(length, capacity - num);
					Array.Copy(source, offset, buffer, num, chunk);
					offset += chunk;
					length -= chunk;
					num = (num + chunk) % capacity;
					count += chunk;
				}
			}
		}
		/// <summary>
		/// Returns -1 when the buffer is empty, otherwise the next byte as 0 to 255.
		/// </summary>
		public int ReadByte()
		{
			lock (syncRoot)
			{
				if (count == 0)
					return -1;
				int value = buffer[readPosition];
				readPosition = (readPosition + 1) % capacity;
				count--;
				return value;
			}
		}
	}
}
