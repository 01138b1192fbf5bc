/*
 * Runs the client side of an elliptic-curve Diffie-Hellman exchange on the curve named by
 * curveName. If the raw shared secret is available, it is normalized and wrapped in a
 * LengthPrefixedHash, and the algorithm is disposed. Otherwise the secret stays inside a key
 * material deriver, and a KeyMaterialHash takes over the algorithm. The exchange hash is then
 * retried with a second length-prefix setting if the signature check fails.
 */
#pragma warning disable 0162
using System;
using System.IO;
using System.Diagnostics;
using Rebex;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class EcdhKeyExchange : KeyExchange
{
	private readonly string curveName;
	private readonly HashingAlgorithmId hashAlgorithm;
	private readonly int keySize;

	public override void Exchange(SshSession session, byte[] clientVersion, byte[] serverVersion, byte[]
		clientKexInit, byte[] serverKexInit, out HashDerivation hash, out byte[] exchangeHash, out SshPublicKey hostKey)
	{
		session.LogMessage(LogLevel.Debug, "Negotiating key.");

		AsymmetricKeyAlgorithm algorithm = new AsymmetricKeyAlgorithm();
		byte[] clientValue;
		byte[] serverHostKey;
		byte[] serverValue;
		byte[] signature;
		try
		{

		algorithm.GenerateKey(AsymmetricKeyAlgorithmId.ECDiffieHellman, this.curveName, 0);

		// generate key
		clientValue = algorithm.GetKeyExchangeValue();
		// The client value is sent unchanged, without the EnsurePositive step used in the classic
		// exchange.
		DhInitRawPacket initPacket = new DhInitRawPacket(clientValue);
		session.SendPacket(initPacket, true);

		// get key reply
		byte[] reply = session.ReceivePacket(ConnectionMode.Client);
		KexReplyPacket replyPacket = new KexReplyPacket(reply, 0, reply.Length, EncodingTools.ASCII);
		serverHostKey = replyPacket.GetHostKey();
		serverValue = replyPacket.GetPublicValue();
		signature = replyPacket.GetSignature();

		// compute shared secret
		byte[] sharedSecret = algorithm.ComputeRawSharedSecret(serverValue);
		// A null result means the raw secret cannot be exported, so the deriver path is taken.
		if (sharedSecret != null)
		{
			byte[] normalizedSecret = ByteArrayHelper.Normalize(sharedSecret);

			hash = new LengthPrefixedHash(this.hashAlgorithm, normalizedSecret);
			algorithm.Dispose();
		}
		else
		{
			KeyMaterialDeriver deriver = algorithm.GetKeyMaterialDeriver(serverValue);
			hash = new KeyMaterialHash(deriver, algorithm, this.hashAlgorithm);
			// Clearing the local hands the algorithm to the KeyMaterialHash, so it is not disposed
			// here.
			algorithm = null;
		}
		}
		catch
		{
			if (algorithm != null)
				algorithm.Dispose();
			throw;
		}

		session.LogMessage(LogLevel.Debug, "Validating signature.");

		MemoryStream data = new MemoryStream();

		WriteLengthPrefixed(data, clientVersion);
		WriteLengthPrefixed(data, serverVersion);
		WriteLengthPrefixed(data, clientKexInit);
		WriteLengthPrefixed(data, serverKexInit);
		WriteLengthPrefixed(data, serverHostKey);
		WriteLengthPrefixed(data, clientValue);
		WriteLengthPrefixed(data, serverValue);

		KeyMaterialHash materialHash = hash as KeyMaterialHash;
		if (materialHash != null)
		{
			session.LogMessage(LogLevel.Debug, "Using MS CNG key material deriver.");

			// Rounds bits up to whole bytes: a 256-bit key gives (256+7)/8 = 32 and a 521-bit key
			// gives 66.
			int length = (this.keySize + 7) / 8;
			// The first attempt uses the -1 setting. If the signature does not verify, the hash is
			// derived again with 0.
			materialHash.SetLengthPrefix(length, -1);

			exchangeHash = hash.Derive(data.ToArray(), null);
			if (CheckServerSignature(serverHostKey, exchangeHash, signature, out hostKey) == null)
				return;

			// retry with a different length prefix
			materialHash.SetLengthPrefix(length, 0);
		}

		// Reached once on the raw-secret path, or as the second attempt on the deriver path.
		exchangeHash = hash.Derive(data.ToArray(), null);
		SshException error = CheckServerSignature(serverHostKey, exchangeHash, signature, out hostKey);
		if (error == null)
			return;

		// The hint is added only when the deriver was used, since only that path depends on the
		// length-prefix setting.
		if (materialHash != null)
		{
			session.LogMessage(LogLevel.Info, "Signature validation failed, possibly due to unsuitable key material deriver.");
			error.Hint = "MicrosoftKeyDeriver";
		}

		throw error;
	}
}
