/*
 * A stream whose every member forwards to a delegate in a StreamDelegates object given at
 * construction. Properties, Seek, Read, Write, Flush and SetLength call their delegates directly,
 * while ReleaseResources calls Close only when it is set.
 */
using System;
using System.IO;

using Rebex;

#region overrides

internal class DelegateStream : BaseStream
{

	private readonly DelegateStream.StreamDelegates functions;

	public DelegateStream(DelegateStream.StreamDelegates mapping)
	{
		this.functions = mapping;

		// A null mapping throws ArgumentNullException, so no instance is ever left without a
		// StreamDelegates object.
		if (mapping == null)
		{
			throw new ArgumentNullException("mapping");
		}
	}

	public override Boolean CanRead
	{
		get { return this.functions.CanRead2(); }
	}

	public override Boolean CanSeek
	{
		get { return this.functions.CanSeek2(); }
	}

	public override Boolean CanWrite
	{
		get { return this.functions.CanWrite2(); }
	}

	public override Int64 Length
	{
		get { return this.functions.Length2(); }
	}

	public override Int64 Position
	{
		// Getting and setting Position use two separate delegates, GetPosition and SetPosition,
		// which are set independently.
		get { return this.functions.GetPosition(); }
		set { this.functions.SetPosition(value); }
	}

	public override void Flush()
	{
		this.functions.Flush2();
	}

	public override Int64 Seek(Int64 offset, SeekOrigin origin)
	{
		return this.functions.Seek2(offset, origin);
	}

	public override void SetLength(Int64 value)
	{
		this.functions.SetLength2(value);
	}

	public override Int32 Read(Byte[] buffer, Int32 offset, Int32 count)
	{
		return this.functions.Read2(buffer, offset, count);
	}

	public override void Write(Byte[] buffer, Int32 offset, Int32 count)
	{
		this.functions.Write2(buffer, offset, count);
	}

	protected override void ReleaseResources()
	{
		if (this.functions.Close == null)
		{
			return;
		}

		this.functions.Close();
	}

	/// <summary>
	/// Close is the only delegate checked for null; if any other is left unset, calling its stream
	/// member throws NullReferenceException.
	/// </summary>
	public class StreamDelegates
	{

		public Action Flush2 { get; set; }

		public Func<Int64, SeekOrigin, Int64> Seek2 { get; set; }

		public Action<Int64> SetLength2 { get; set; }

		public Func<Byte[], Int32, Int32, Int32> Read2 { get; set; }

		public Action<Byte[], Int32, Int32> Write2 { get; set; }

		public Func<Boolean> CanRead2 { get; set; }

		public Func<Boolean> CanWrite2 { get; set; }

		public Func<Boolean> CanSeek2 { get; set; }

		public Func<Int64> Length2 { get; set; }

		public Func<Int64> GetPosition { get; set; }

		public Action Close { get; set; }

		public Action<Int64> SetPosition { get; set; }

	}
}

#endregion
