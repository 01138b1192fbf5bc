/*
 * Declares, as abstract members only, what a cipher suite exposes: Maybe-wrapped streams, AEAD and
 * HMAC flags, key kind, hash algorithm, suite id, record counters, traffic secrets and
 * verification mode. It also declares Dispose and Clone for derived classes to implement.
 */
using System;
using Rebex.Security.Cryptography;

internal abstract class CipherSuiteDescriptor : IDisposable {
    public abstract Maybe<IMacStream> Inputs {
        get;
    }

    public abstract Maybe<IHandshakeStream> Outputs {
        get;
    }

    public abstract Maybe<IMacStream> Secrets {
        get;
    }

    public abstract Maybe<IHandshakeStream> Results {
        get;
    }

    public abstract bool IsAead {
        get;
    }

    public abstract bool IsHmac {
        get;
    }

    public abstract KeyKind Transform {
        get;
    }

    public abstract HashingAlgorithmId HashAlgorithm {
        get;
    }

    public abstract CipherSuite2 Suite {
        get;
    }

    public abstract RecordCounters Parameters {
        get;
    }

    public abstract TrafficSecrets Kdf {
        get;
    }

    public abstract VerificationMode Padding {
        get;
    }

    public abstract void Dispose();

    public abstract CipherSuiteDescriptor Clone();
}
