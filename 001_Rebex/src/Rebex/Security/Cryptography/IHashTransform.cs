/*
 * A running hash: data goes in through Process, GetHash finishes and returns the digest, Reset
 * starts a new message. HashSize is in bits.
 */
using System;

namespace Rebex.Security.Cryptography
{
	internal interface IHashTransform : IDisposable
	{
		int HashSize { get; }
		void Reset();
		void Process(byte[] buffer, int offset, int count);
		byte[] GetHash();
	}
}
