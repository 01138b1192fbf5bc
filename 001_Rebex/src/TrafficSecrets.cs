/*
 * Bundles the five secrets of one key schedule stage and hides them once disposed; the base and
 * client secrets must be valid, while the other three may be defaults. ResumptionSecret returns
 * the third constructor argument (a ServerSecret), ServerSecret the fourth (a BinderSecret) and
 * FinalSecret the fifth.
 */
using System;


internal sealed class TrafficSecrets : System.IDisposable{
	public TrafficSecrets(BaseSecret baseSecret, ClientSecret clientSecret, ServerSecret serverSecret, BinderSecret binderSecret, ResumptionSecret resumptionSecret){
		if(!baseSecret.IsValid){
			throw new System.ArgumentException("baseSecret");
		}
		if(!clientSecret.IsValid){
			throw new System.ArgumentException("clientSecret");
		}
		this.baseSecret = baseSecret;
		this.clientSecret = clientSecret;
		this.serverSecret = serverSecret;
		this.binderSecret = binderSecret;
		this.resumptionSecret = resumptionSecret;
	}

	public BaseSecret BaseSecret{
		get{
			EnsureNotDisposed();
			return baseSecret;
		}
	}

	public ClientSecret ClientSecret{
		get{
			EnsureNotDisposed();
			return clientSecret;
		}
	}

	public ServerSecret ResumptionSecret{
		get{
			EnsureNotDisposed();
			return serverSecret;
		}
	}

	public BinderSecret ServerSecret{
		get{
			EnsureNotDisposed();
			return binderSecret;
		}
	}

	public ResumptionSecret FinalSecret{
		get{
			EnsureNotDisposed();
			return resumptionSecret;
		}
	}

	/// <summary>
	/// Resets every field to its default and sets the flag, so later getters go to
	/// TlsThrowHelper.ThrowDisposed; a second call does nothing.
	/// </summary>
	public void Dispose(){
		if(disposed){
			return;
		}
		baseSecret = default(BaseSecret);
		clientSecret = default(ClientSecret);
		serverSecret = default(ServerSecret);
		binderSecret = default(BinderSecret);
		resumptionSecret = default(ResumptionSecret);
		disposed = true;
	}

	private void EnsureNotDisposed(){
		if(!disposed){
			return;
		}
		TlsThrowHelper.ThrowDisposed(GetType());
	}

	private BinderSecret binderSecret;

	private ResumptionSecret resumptionSecret;

	private bool disposed;

	private BaseSecret baseSecret;

	private ClientSecret clientSecret;

	private ServerSecret serverSecret;
}
