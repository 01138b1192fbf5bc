/*
 * Lets callers subscribe to an IObservable with plain delegates. SubscribeActions checks the
 * source and onNext, wraps all three delegates in a private observer, and returns the source's
 * subscription handle. The onError and onCompleted delegates are optional.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Permissions;

#pragma warning disable 1591

internal static class ObservableExtensions2
{
	public static IDisposable SubscribeActions<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError = null, Action onCompleted = null)
	{
		if (source == null)
			throw new ArgumentNullException("source");
		if (onNext == null)
			throw new ArgumentNullException("onNext");

		return source.Subscribe(new ActionObserver<T>(onNext, onError, onCompleted));
	}

	private class ActionObserver<T> : IObserver<T>
	{
		private readonly Action<T> _onNext;
		private readonly Action<Exception> _onError;
		private readonly Action _onCompleted;

		public ActionObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
		{
			this._onNext = onNext;
			this._onError = onError;
			this._onCompleted = onCompleted;
		}

		public void OnNext(T value)
		{
			this._onNext(value);
		}

		public void OnError(Exception error)
		{
			// Without an onError delegate, the error notification is ignored rather than thrown.
			if (this._onError != null)
				this._onError(error);
		}

		public void OnCompleted()
		{
			// A missing onCompleted delegate likewise makes completion a no-op.
			if (this._onCompleted != null)
				this._onCompleted();
		}
	}
}
