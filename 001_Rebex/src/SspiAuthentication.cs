using System;
using System.Runtime.InteropServices;
using Rebex.Security.Authentication;

/// <summary>
/// Windows SSPI (secur32.dll) on the client side: acquires the current user's credentials for a
/// package ("NTLM") and turns each server challenge into the next token. Where secur32.dll does not
/// exist (Mono on Linux) the first call fails with DllNotFoundException.
/// </summary>
internal sealed class SspiAuthentication : IDisposable
{
	private const int SecBufferToken = 2;
	private const int SecurityNativeDrep = 0x10;
	private const int IscReqConnection = 0x800;
	private const int SecEOk = 0;
	private const int SecIContinueNeeded = 0x90312;
	private const int MaxTokenSize = 12288;

	private readonly CredentialHandle credential = new CredentialHandle();
	private readonly SecurityContextHandle context = new SecurityContextHandle();
	private readonly string target;

	public SspiAuthentication(string package, string target)
	{
		this.target = target;
		long expiry;
		int status = AcquireCredentialsHandle(null, package, (int)CredentialUse.Outbound, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, credential.GetPointer(), out expiry);
		if (status != SecEOk)
			throw new SspiException("AcquireCredentialsHandle failed.", status);
	}

	/// <summary>
	/// The next token to send: the first one for a null challenge, then the answer to the server's.
	/// </summary>
	public byte[] GetToken(byte[] challenge)
	{
		SecBufferList input = SecBufferList.Empty;
		if (challenge != null)
		{
			input = new SecBufferList(1);
			input.SetBuffer(0, SecBufferToken, challenge);
		}
		var output = new SecBufferList(1);
		output.SetBuffer(0, SecBufferToken, new byte[MaxTokenSize]);

		int attributes;
		long expiry;
		int status = InitializeSecurityContext(credential.GetPointer(), context.IsEmpty ? IntPtr.Zero : context.GetPointer(), target, IscReqConnection, 0, SecurityNativeDrep, input.GetPointer(), 0, context.GetPointer(), output.GetPointer(), out attributes, out expiry);
		if (status != SecEOk && status != SecIContinueNeeded)
			throw new SspiException("InitializeSecurityContext failed.", status);
		return output.GetBuffer(0);
	}

	public void Dispose()
	{
		context.Dispose();
		credential.Dispose();
	}

	[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
	private static extern int AcquireCredentialsHandle(string principal, string package, int credentialUse, IntPtr logonId, IntPtr authData, IntPtr getKeyFunction, IntPtr getKeyArgument, IntPtr credential, out long expiry);

	[DllImport("secur32.dll", CharSet = CharSet.Unicode)]
	private static extern int InitializeSecurityContext(IntPtr credential, IntPtr context, string targetName, int contextRequirements, int reserved1, int targetDataRepresentation, IntPtr input, int reserved2, IntPtr newContext, IntPtr output, out int contextAttributes, out long expiry);

	[DllImport("secur32.dll")]
	internal static extern int DeleteSecurityContext(IntPtr context);

	[DllImport("secur32.dll")]
	internal static extern int FreeCredentialsHandle(IntPtr credential);
}
