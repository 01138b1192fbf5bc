/*
 * Runs the client side of a classic Diffie-Hellman exchange. It loads the group chosen by
 * groupSize, sends the client's public value and reads the server's reply. It then wraps the
 * shared secret in a LengthPrefixedHash and hashes the length-prefixed transcript to get the
 * exchange hash. The server's signature over that hash must check out before the method returns.
 */
#pragma warning disable 0162
using System;
using System.IO;
using System.Diagnostics;
using Rebex;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class DhKeyExchange : KeyExchange
{
	private readonly int groupSize;
	private readonly HashingAlgorithmId hashAlgorithm;

	public override void Exchange(SshSession session, byte[] clientVersion, byte[] serverVersion, byte[]
		clientKexInit, byte[] serverKexInit, out HashDerivation hash, out byte[] exchangeHash, out SshPublicKey hostKey)
	{
		session.LogMessage(LogLevel.Debug, "Negotiating key.");

		byte[] clientValue;
		byte[] signature;
		byte[] serverHostKey;
		byte[] serverValue;

		using (AsymmetricKeyAlgorithm algorithm = new AsymmetricKeyAlgorithm())
		{
			// get suitable group
			DiffieHellmanParameters parameters = AsymmetricKeyAlgorithm.GetDiffieHellmanParameters(groupSize);

			// The group parameters must be imported before KeySize or GetKeyExchangeValue can be
			// read from the algorithm.
			algorithm.ImportKey(parameters);

			// Both sizes are only written to the log here.
			int minimumKeySize = session.Parameters.MinimumDiffieHellmanKeySize;
			int keySize = algorithm.KeySize;
			session.LogFormat(LogLevel.Info, "Using {0}-bit Diffie-Hellman prime " +
					 "(minimum allowed size is {1} bits).", keySize, minimumKeySize);

			// generate key
			clientValue = EnsurePositive(algorithm.GetKeyExchangeValue());
			DhInitPacket initPacket = new DhInitPacket(clientValue);
			session.SendPacket(initPacket, true);

			// get key reply
			byte[] reply = session.ReceivePacket(ConnectionMode.Client);
			// The reply supplies three values: the host key blob, the server's public value and
			// the signature over the exchange hash.
			DhReplyPacket replyPacket = new DhReplyPacket(reply, 0, reply.Length, EncodingTools.ASCII);
			signature = replyPacket.GetSignatureBlob();
			serverHostKey = replyPacket.GetHostKey();
			serverValue = replyPacket.GetPublicValue();

			// compute shared secret
			byte[] sharedSecret = EnsurePositive(algorithm.ComputeSharedSecret(serverValue));

			// The hash is created inside the using block because the shared secret exists only
			// there, and the algorithm is disposed on leaving it.
			hash = new LengthPrefixedHash(hashAlgorithm, sharedSecret);
		}

		session.LogMessage(LogLevel.Debug, "Validating signature.");

		using (MemoryStream data = new MemoryStream())
		{
			// The seven fields must be written in exactly this order, since the server signed the
			// hash of the same sequence.
			WriteLengthPrefixed(data, clientVersion);
			WriteLengthPrefixed(data, serverVersion);
			WriteLengthPrefixed(data, clientKexInit);
			WriteLengthPrefixed(data, serverKexInit);
			WriteLengthPrefixed(data, serverHostKey);
			WriteLengthPrefixed(data, clientValue);
			WriteLengthPrefixed(data, serverValue);

			// hash exchange data
			exchangeHash = hash.Derive(data.ToArray(), null);
		}

		// Any failure comes back as an exception object and is thrown here, so the method ends
		// without returning an unverified exchange hash.
		Exception error = CheckServerSignature(serverHostKey, exchangeHash, signature, out hostKey);
		if (error != null)
			throw error;
	}
}
