/*
 * Owns an asymmetric key holder together with its named group and disposes the holder once. Both
 * getters throw after disposal.
 */
using System;
using Rebex.Security.Cryptography;

internal class ResourceHandle : System.IDisposable
{
	readonly AsymmetricKeyHolder resource;
	readonly NamedGroup groupId;
	bool disposed;
	public ResourceHandle(AsymmetricKeyHolder resource, NamedGroup groupId)
	{
		this.resource = resource;
		this.groupId = groupId;
		disposed = false;
	}
	public AsymmetricKeyHolder Resource { get { EnsureNotDisposed(); return resource; } }
	public NamedGroup GroupId { get { EnsureNotDisposed(); return groupId; } }
	protected virtual void Dispose(bool disposing)
	{
		// Reads the holder through the Resource getter. This works only because Dispose sets the
		// flag after this call; swapping those two steps would make this throw.
		if (disposing)
			Resource.Dispose();
	}
	public void Dispose()
	{
		// A second Dispose returns here without touching the holder.
		if (disposed)
			return;
		Dispose(true);
		disposed = true;
	}
	protected virtual void EnsureNotDisposed()
	{
		if (disposed)
			TlsThrowHelper.ThrowDisposed(typeof(ResourceHandle));
	}
}
