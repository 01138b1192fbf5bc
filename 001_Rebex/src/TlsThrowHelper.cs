/*
 * Throw helpers that build TLS 1.3 messages naming a type's full name through StringFormatter, for
 * disposed objects and invalid state.
 */
using System;


internal class TlsThrowHelper {

	public static void ThrowDisposed(Type type) {
		string format = "TLS 1.3: Cannot access a disposed instance ({0}).";
		throw new ObjectDisposedException(null, StringFormatter.Format(format, new object[] { type.FullName }));
	}


	public static void ThrowInvalidState<T>() {
		string format = "TLS 1.3: Object is not valid ({0}).";
		// The message names the generic argument T, not the runtime type of any instance.
		string message = StringFormatter.Format(format, new object[] { typeof(T).FullName });
		throw new InvalidOperationException(message);
	}


	public static void ThrowUnwrapped(Exception exception) {
		ThrowUnwrappedWithMessage(null, exception);
	}


	public static void ThrowUnwrappedWithMessage(string message, Exception exception) {
	}

}
