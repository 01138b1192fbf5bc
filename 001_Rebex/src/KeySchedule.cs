/*
 * Holds one stage of key material for a record layer: a stage kind, a role, a hash algorithm id, a
 * cipher suite, a TrafficSecrets bundle and up to four optional streams, two active and two
 * pending. Most getters check the disposed flag before returning, but Suite, Parameters, Kdf and
 * Padding return without it. CreateReadOnlyView wraps an instance in a forwarding descriptor whose
 * Dispose does nothing and whose Clone returns the wrapped schedule, so only the inner object can
 * release the streams and secrets.
 */
using System;


internal sealed class KeySchedule : CipherSuiteDescriptor{

	/// <summary>
	/// Convenience form for schedules with nothing pending: both pending slots get None.
	/// </summary>
	public KeySchedule(VerificationMode role, KeyKind type, Maybe<IMacStream> inputs, Maybe<IHandshakeStream> outputs, TrafficSecrets secrets, Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithm, CipherSuite2 suite) :this(role, type, inputs, outputs, Maybe<IMacStream>.None, Maybe<IHandshakeStream>.None, secrets, hashAlgorithm, suite){}

	/// <summary>
	/// Refuses a null secrets bundle and the default KeyKind; role, hash id and suite are taken as
	/// given, so a default suite is accepted, as the early stage passes one. Each schedule starts
	/// with its own new RecordCounters.
	/// </summary>
	public KeySchedule(VerificationMode role, KeyKind type, Maybe<IMacStream> inputs, Maybe<IHandshakeStream> outputs, Maybe<IMacStream> pendingInputs, Maybe<IHandshakeStream> pendingOutputs, TrafficSecrets secrets, Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithm, CipherSuite2 suite){
		if(secrets == null){
			throw new System.ArgumentNullException("secrets");
		}
		if(type == default(KeyKind)){
			throw new System.ArgumentException("type");
		}
		this.role = role;
		this.type = type;
		this.inputs = inputs;
		this.pendingInputs = pendingInputs;
		this.outputs = outputs;
		this.pendingOutputs = pendingOutputs;
		this.trafficSecrets = secrets;
		this.hashAlgorithm = hashAlgorithm;
		this.suite = suite;
		counters = new RecordCounters();
		disposed = false;
	}

	public override Maybe<IMacStream> Inputs{
		get{
			EnsureNotDisposed();
			return inputs;
		}
	}

	public override Maybe<IHandshakeStream> Outputs{
		get{
			EnsureNotDisposed();
			return outputs;
		}
	}

	/// <summary>
	/// Secrets and Results expose the pending slots, not the secrets bundle; Kdf is the property
	/// that returns the TrafficSecrets.
	/// </summary>
	public override Maybe<IMacStream> Secrets{
		get{
			EnsureNotDisposed();
			return pendingInputs;
		}
	}

	public override Maybe<IHandshakeStream> Results{
		get{
			EnsureNotDisposed();
			return pendingOutputs;
		}
	}

	/// <summary>
	/// True when the Inputs slot holds a stream, so a handshake-stage client schedule, whose input
	/// stream is still pending, reports false.
	/// </summary>
	public override bool IsAead{
		get{
			EnsureNotDisposed();
			return Inputs.HasValue;
		}
	}

	public override bool IsHmac{
		get{
			EnsureNotDisposed();
			return Outputs.HasValue;
		}
	}

	public override KeyKind Transform{
		get{
			EnsureNotDisposed();
			return type;
		}
	}

	public override Rebex.Security.Cryptography.HashingAlgorithmId HashAlgorithm{
		get{
			EnsureNotDisposed();
			return hashAlgorithm;
		}
	}

	/// <summary>
	/// This getter and the next three skip EnsureNotDisposed and still answer after Dispose; Kdf
	/// then returns a disposed TrafficSecrets whose own getters refuse access.
	/// </summary>
	public override CipherSuite2 Suite{
		get{
			return suite;
		}
	}

	public override RecordCounters Parameters{
		get{
			return counters;
		}
	}

	public override TrafficSecrets Kdf{
		get{
			return trafficSecrets;
		}
	}

	public override VerificationMode Padding{
		get{
			return role;
		}
	}

	/// <summary>
	/// Disposes each present stream in the four slots and the secrets bundle once; later calls
	/// return immediately.
	/// </summary>
	public override void Dispose(){
		if(disposed){
			return;
		}
		ReleaseResources(true);
		disposed = true;
	}

	/// <summary>
	/// Returns the same instance, not a copy, so disposing the clone disposes this schedule.
	/// </summary>
	public override CipherSuiteDescriptor Clone(){
		return this;
	}

	private void EnsureNotDisposed(){
		if(!disposed){
			return;
		}
		TlsThrowHelper.ThrowDisposed(GetType());
	}

	private void ReleaseResources(bool disposing){
		if(disposing){
			// Switch runs the first delegate when a stream is present and the empty one on None,
			// so absent slots are skipped.
			inputs.Switch(delegate(IMacStream stream){stream.Dispose();}, delegate{});
			outputs.Switch(delegate(IHandshakeStream stream){stream.Dispose();}, delegate{});
			pendingInputs.Switch(delegate(IMacStream stream){stream.Dispose();}, delegate{});
			pendingOutputs.Switch(delegate(IHandshakeStream stream){stream.Dispose();}, delegate{});
			trafficSecrets.Dispose();
		}
	}

	/// <summary>
	/// Every schedule built by KeyScheduleDeriver leaves through this wrapper.
	/// </summary>
	internal CipherSuiteDescriptor CreateReadOnlyView(){
		return new ReadOnlyKeySchedule(this);
	}

	private readonly CipherSuite2 suite;
	private readonly Maybe<IHandshakeStream> outputs;
	private readonly Maybe<IMacStream> inputs;
	private readonly VerificationMode role;
	private readonly Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithm;
	private readonly Maybe<IHandshakeStream> pendingOutputs;
	private readonly Maybe<IMacStream> pendingInputs;
	private readonly RecordCounters counters;
	private readonly KeyKind type;
	private bool disposed;
	private readonly TrafficSecrets trafficSecrets;

	/// <summary>
	/// Forwards every getter to the wrapped descriptor, so the inner schedule's disposed checks
	/// still apply.
	/// </summary>
	private class ReadOnlyKeySchedule : CipherSuiteDescriptor{
		public ReadOnlyKeySchedule(CipherSuiteDescriptor inner){
			this.inner = inner;
		}

		public override Maybe<IMacStream> Inputs{
			get{
				return inner.Inputs;
			}
		}

		public override Maybe<IHandshakeStream> Outputs{
			get{
				return inner.Outputs;
			}
		}

		public override Maybe<IMacStream> Secrets{
			get{
				return inner.Secrets;
			}
		}

		public override Maybe<IHandshakeStream> Results{
			get{
				return inner.Results;
			}
		}

		public override bool IsAead{
			get{
				return inner.IsAead;
			}
		}

		public override bool IsHmac{
			get{
				return inner.IsHmac;
			}
		}

		public override KeyKind Transform{
			get{
				return inner.Transform;
			}
		}

		public override Rebex.Security.Cryptography.HashingAlgorithmId HashAlgorithm{
			get{
				return inner.HashAlgorithm;
			}
		}

		public override CipherSuite2 Suite{
			get{
				return inner.Suite;
			}
		}

		public override RecordCounters Parameters{
			get{
				return inner.Parameters;
			}
		}

		public override TrafficSecrets Kdf{
			get{
				return inner.Kdf;
			}
		}

		public override VerificationMode Padding{
			get{
				return inner.Padding;
			}
		}

		/// <summary>
		/// Disposing the view leaves the wrapped schedule untouched; the owner of the streams
		/// reaches the inner object through Clone.
		/// </summary>
		public override void Dispose(){}

		public override CipherSuiteDescriptor Clone(){return inner;}

		private readonly CipherSuiteDescriptor inner;
	}

}
