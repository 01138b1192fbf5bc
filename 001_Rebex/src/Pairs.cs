// The intermediate results of the handshake and record steps: each step pairs the result so far
// (the first item) with what it adds (the second), under the names the steps read them by.

internal sealed class BinderSecretPair<T1, T2>
{
	/// <summary>
	/// Both arguments are stored as given, with no null check; the private setters mean only the
	/// constructor sets either value.
	/// </summary>
	public BinderSecretPair(T1 binderSecret, T2 requiredHashAlgorithmId)
	{
		BinderSecret = binderSecret;
		RequiredHashAlgorithmId = requiredHashAlgorithmId;
	}

	public T1 BinderSecret { get; private set; }

	public T2 RequiredHashAlgorithmId { get; private set; }
}

/// <summary>
/// Like every pair here it is sealed and does not override Equals, so two pairs holding equal items
/// still compare unequal by reference.
/// </summary>
internal sealed class CertificateAuthoritiesResultPair<T1, T2>
{
	public CertificateAuthoritiesResultPair(T1 context, T2 certificateAuthoritiesResult)
	{
		Context = context;
		CertificateAuthoritiesResult = certificateAuthoritiesResult;
	}

	public T1 Context { get; private set; }

	public T2 CertificateAuthoritiesResult { get; private set; }
}

/// <summary>
/// The certificate message is the first item and the store result the second;
/// StoreResultVerifyStatePair puts its store result first, so check the position before reading
/// one.
/// </summary>
internal sealed class CertificateMessagePair<T1, T2>
{
	public CertificateMessagePair(T1 certificateMessage, T2 storeResult)
	{
		CertificateMessage = certificateMessage;
		StoreResult = storeResult;
	}

	public T1 CertificateMessage { get; private set; }

	public T2 StoreResult { get; private set; }
}

/// <summary>
/// T1 and T2 have no constraints; a value-type item is copied into the pair, while a reference-type
/// item is shared with the caller.
/// </summary>
internal sealed class CertificateStatePair<T1, T2>
{
	public CertificateStatePair(T1 context, T2 certificateState)
	{
		Context = context;
		CertificateState = certificateState;
	}

	public T1 Context { get; private set; }

	public T2 CertificateState { get; private set; }
}

/// <summary>
/// It only carries the certificate and the store result and runs no check on either.
/// </summary>
internal sealed class CertificateStoreResultPair<T1, T2>
{
	public CertificateStoreResultPair(T1 certificate, T2 storeResult)
	{
		Certificate = certificate;
		StoreResult = storeResult;
	}

	public T1 Certificate { get; private set; }

	public T2 StoreResult { get; private set; }
}

/// <summary>
/// As in CertificateMessagePair, the store result is the second item and is read through
/// StoreResult.
/// </summary>
internal sealed class CertificateVerifyPair<T1, T2>
{
	public CertificateVerifyPair(T1 certificateVerify, T2 storeResult)
	{
		CertificateVerify = certificateVerify;
		StoreResult = storeResult;
	}

	public T1 CertificateVerify { get; private set; }

	public T2 StoreResult { get; private set; }
}

/// <summary>
/// Nothing in the class changes Context or ChangeCipherSpecResult after the constructor returns.
/// </summary>
internal sealed class ChangeCipherSpecPair<T1, T2>
{
	public ChangeCipherSpecPair(T1 context, T2 changeCipherSpecResult)
	{
		Context = context;
		ChangeCipherSpecResult = changeCipherSpecResult;
	}

	public T1 Context { get; private set; }

	public T2 ChangeCipherSpecResult { get; private set; }
}

/// <summary>
/// ClientHello holds whatever T2 the step passes in; the pair neither parses nor validates it.
/// </summary>
internal sealed class ClientHelloPair<T1, T2>
{
	public ClientHelloPair(T1 context, T2 clientHello)
	{
		Context = context;
		ClientHello = clientHello;
	}

	public T1 Context { get; private set; }

	public T2 ClientHello { get; private set; }
}

/// <summary>
/// ContentTypeResult is stored without being inspected, and a null reference result stays null.
/// </summary>
internal sealed class ContentTypeCheckPair<T1, T2>
{
	public ContentTypeCheckPair(T1 context, T2 contentTypeResult)
	{
		Context = context;
		ContentTypeResult = contentTypeResult;
	}

	public T1 Context { get; private set; }

	public T2 ContentTypeResult { get; private set; }
}

/// <summary>
/// ParsedRecord is the first item and MaxSizeResult the second; unlike most pairs here, neither
/// property is called Context.
/// </summary>
internal sealed class DeserializedContentPair<T1, T2>
{
	public DeserializedContentPair(T1 parsedRecord, T2 maxSizeResult)
	{
		ParsedRecord = parsedRecord;
		MaxSizeResult = maxSizeResult;
	}

	public T1 ParsedRecord { get; private set; }

	public T2 MaxSizeResult { get; private set; }
}

/// <summary>
/// Context and ExtensionsResult are set only here, and the class holds no other state.
/// </summary>
internal sealed class ExtensionsResultPair<T1, T2>
{
	public ExtensionsResultPair(T1 context, T2 extensionsResult)
	{
		Context = context;
		ExtensionsResult = extensionsResult;
	}

	public T1 Context { get; private set; }

	public T2 ExtensionsResult { get; private set; }
}

/// <summary>
/// Finished is the first item and FinishedStep the second; no link between the two is checked.
/// </summary>
internal sealed class FinishedKeyPair<T1, T2>
{
	public FinishedKeyPair(T1 finished, T2 finishedStep)
	{
		Finished = finished;
		FinishedStep = finishedStep;
	}

	public T1 Finished { get; private set; }

	public T2 FinishedStep { get; private set; }
}

/// <summary>
/// Despite its name it has the same shape as the other pairs: DataChunk is first and
/// AppDataAllowedResult second.
/// </summary>
internal sealed class HandshakeResult<T1, T2>
{
	public HandshakeResult(T1 dataChunk, T2 appDataAllowedResult)
	{
		DataChunk = dataChunk;
		AppDataAllowedResult = appDataAllowedResult;
	}

	public T1 DataChunk { get; private set; }

	public T2 AppDataAllowedResult { get; private set; }
}

/// <summary>
/// TransparentIdentifier0Part is the first item and TlsInnerPlainText the second.
/// </summary>
internal sealed class InnerPlainTextPair<T1, T2>
{
	public InnerPlainTextPair(T1 transparentIdentifier0Part, T2 tlsInnerPlainText)
	{
		TransparentIdentifier0Part = transparentIdentifier0Part;
		TlsInnerPlainText = tlsInnerPlainText;
	}

	public T1 TransparentIdentifier0Part { get; private set; }

	public T2 TlsInnerPlainText { get; private set; }
}

/// <summary>
/// MessagesHashed is stored as given; the pair does no hashing of its own.
/// </summary>
internal sealed class MessagesHashedPair<T1, T2>
{
	public MessagesHashedPair(T1 context, T2 messagesHashed)
	{
		Context = context;
		MessagesHashed = messagesHashed;
	}

	public T1 Context { get; private set; }

	public T2 MessagesHashed { get; private set; }
}

/// <summary>
/// NewState is stored as given; building the pair changes no state anywhere else.
/// </summary>
internal sealed class NewStatePair<T1, T2>
{
	public NewStatePair(T1 context, T2 newState)
	{
		Context = context;
		NewState = newState;
	}

	public T1 Context { get; private set; }

	public T2 NewState { get; private set; }
}

/// <summary>
/// TlsPlainText and UsedPlainTextBytes are kept without any range or null check.
/// </summary>
internal sealed class PlainTextPair<T1, T2>
{
	public PlainTextPair(T1 tlsPlainText, T2 usedPlainTextBytes)
	{
		TlsPlainText = tlsPlainText;
		UsedPlainTextBytes = usedPlainTextBytes;
	}

	public T1 TlsPlainText { get; private set; }

	public T2 UsedPlainTextBytes { get; private set; }
}

/// <summary>
/// Context is the first item and PskEarlyDataResult the second, both fixed once built.
/// </summary>
internal sealed class PskEarlyDataResultPair<T1, T2>
{
	public PskEarlyDataResultPair(T1 context, T2 pskEarlyDataResult)
	{
		Context = context;
		PskEarlyDataResult = pskEarlyDataResult;
	}

	public T1 Context { get; private set; }

	public T2 PskEarlyDataResult { get; private set; }
}

/// <summary>
/// Identifier5Part is the first item and RemainingData the second.
/// </summary>
internal sealed class RemainingDataPair<T1, T2>
{
	public RemainingDataPair(T1 identifier5Part, T2 remainingData)
	{
		Identifier5Part = identifier5Part;
		RemainingData = remainingData;
	}

	public T1 Identifier5Part { get; private set; }

	public T2 RemainingData { get; private set; }
}

/// <summary>
/// Both items are results: RequestContextResult is first and SignatureResult second.
/// </summary>
internal sealed class RequestContextSignatureResultPair<T1, T2>
{
	public RequestContextSignatureResultPair(T1 requestContextResult, T2 signatureResult)
	{
		RequestContextResult = requestContextResult;
		SignatureResult = signatureResult;
	}

	public T1 RequestContextResult { get; private set; }

	public T2 SignatureResult { get; private set; }
}

/// <summary>
/// SerializedClientHelloLeadingItem is the first item and SerializedClientHello the second.
/// </summary>
internal sealed class SerializedClientHelloPair<T1, T2>
{
	public SerializedClientHelloPair(T1 serializedClientHelloLeadingItem, T2 serializedClientHello)
	{
		SerializedClientHelloLeadingItem = serializedClientHelloLeadingItem;
		SerializedClientHello = serializedClientHello;
	}

	public T1 SerializedClientHelloLeadingItem { get; private set; }

	public T2 SerializedClientHello { get; private set; }
}

/// <summary>
/// Context is the first item and ServerHello the second; the pair only carries them.
/// </summary>
internal sealed class ServerHelloPair<T1, T2>
{
	public ServerHelloPair(T1 context, T2 serverHello)
	{
		Context = context;
		ServerHello = serverHello;
	}

	public T1 Context { get; private set; }

	public T2 ServerHello { get; private set; }
}

/// <summary>
/// StoreClientHelloLeadingItem is the first item and StoreResult the second.
/// </summary>
internal sealed class StoreClientHelloPair<T1, T2>
{
	public StoreClientHelloPair(T1 storeClientHelloLeadingItem, T2 storeResult)
	{
		StoreClientHelloLeadingItem = storeClientHelloLeadingItem;
		StoreResult = storeResult;
	}

	public T1 StoreClientHelloLeadingItem { get; private set; }

	public T2 StoreResult { get; private set; }
}

/// <summary>
/// The plain pair of a context and a store result, in that order.
/// </summary>
internal sealed class StoreResultPair<T1, T2>
{
	public StoreResultPair(T1 context, T2 storeResult)
	{
		Context = context;
		StoreResult = storeResult;
	}

	public T1 Context { get; private set; }

	public T2 StoreResult { get; private set; }
}

/// <summary>
/// Unlike CertificateMessagePair, the store result here is the first item and the waiting state the
/// second.
/// </summary>
internal sealed class StoreResultVerifyStatePair<T1, T2>
{
	public StoreResultVerifyStatePair(T1 storeResult, T2 waitForCertificateVerifyState)
	{
		StoreResult = storeResult;
		WaitForCertificateVerifyState = waitForCertificateVerifyState;
	}

	public T1 StoreResult { get; private set; }

	public T2 WaitForCertificateVerifyState { get; private set; }
}

/// <summary>
/// VerifyResult is the first item and TranscriptHash the second; the hash is neither recomputed nor
/// compared here.
/// </summary>
internal sealed class VerifyResultTranscriptHashPair<T1, T2>
{
	public VerifyResultTranscriptHashPair(T1 verifyResult, T2 transcriptHash)
	{
		VerifyResult = verifyResult;
		TranscriptHash = transcriptHash;
	}

	public T1 VerifyResult { get; private set; }

	public T2 TranscriptHash { get; private set; }
}

/// <summary>
/// Context is the first item and WaitFinishedState the second.
/// </summary>
internal sealed class WaitFinishedStatePair<T1, T2>
{
	public WaitFinishedStatePair(T1 context, T2 waitFinishedState)
	{
		Context = context;
		WaitFinishedState = waitFinishedState;
	}

	public T1 Context { get; private set; }

	public T2 WaitFinishedState { get; private set; }
}

/// <summary>
/// Context is the first item and WaitingServerHelloState the second; as with every pair here,
/// nothing rejects null items.
/// </summary>
internal sealed class WaitingServerHelloPair<T1, T2>
{
	public WaitingServerHelloPair(T1 context, T2 waitingServerHelloState)
	{
		Context = context;
		WaitingServerHelloState = waitingServerHelloState;
	}

	public T1 Context { get; private set; }

	public T2 WaitingServerHelloState { get; private set; }
}
