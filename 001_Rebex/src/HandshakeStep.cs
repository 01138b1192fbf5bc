/*
 * Pairs one handshake message with an optional key schedule and decides who disposes that
 * schedule. When the step is created as pending, it keeps its own clone of the descriptor. If
 * MarkComplete has not been called, Dispose releases that clone; once it has, the clone is left
 * undisposed here. After disposal, reading the message or schedule throws.
 */
using System;
using Rebex.Security.Cryptography;

internal sealed class HandshakeStep : IDisposable
{
	private readonly HandshakeMessage handshakeMessage;

	private readonly Maybe<CipherSuiteDescriptor> keySchedule;

	private bool disposed;

	private bool isPending;

	public HandshakeStep(HandshakeMessage message, Maybe<CipherSuiteDescriptor> schedule)
		: this(message, schedule, false)
	{
	}

	/// <summary>
	/// ownsKeySchedule does two jobs: it sets the pending flag and it chooses cloning. With false,
	/// the caller's descriptor is stored as is, and this step never disposes it.
	/// </summary>
	public HandshakeStep(HandshakeMessage message, Maybe<CipherSuiteDescriptor> schedule, bool ownsKeySchedule)
	{
		bool keepOpen = ownsKeySchedule;
		IsPending = keepOpen;
		if (message == null)
		{
			throw new ArgumentNullException("handshakeMessage");
		}
		// A default Maybe is rejected. A None schedule is still accepted.
		if (schedule == default(Maybe<CipherSuiteDescriptor>))
		{
			throw new ArgumentNullException("keySchedule");
		}
		handshakeMessage = message;
		keySchedule = MaybeExtensions.Map(schedule, delegate(CipherSuiteDescriptor descriptor)
		{
			// keepOpen is captured, so the clone is taken once, at construction.
			return keepOpen ? descriptor.Clone() : descriptor;
		});
		disposed = false;
	}

	public bool IsPending
	{
		get
		{
			return isPending;
		}
		private set
		{
			isPending = value;
		}
	}

	public HandshakeMessage HandshakeMessage
	{
		get
		{
			EnsureNotDisposed();
			return handshakeMessage;
		}
	}

	public Maybe<CipherSuiteDescriptor> KeySchedule
	{
		get
		{
			EnsureNotDisposed();
			return keySchedule;
		}
	}

	/// <summary>
	/// Clearing the flag stops Dispose from releasing the cloned descriptor.
	/// </summary>
	public void MarkComplete()
	{
		EnsureNotDisposed();
		IsPending = false;
	}

	public void Dispose()
	{
		if (!disposed)
		{
			// Only a still-pending step disposes its descriptor. A None schedule takes the empty
			// branch.
			if (IsPending)
			{
				keySchedule.Switch(delegate(CipherSuiteDescriptor descriptor)
				{
					descriptor.Dispose();
				}, delegate
				{
				});
			}
			disposed = true;
		}
	}

	private void EnsureNotDisposed()
	{
		if (disposed)
		{
			TlsThrowHelper.ThrowDisposed(GetType());
		}
	}
}
