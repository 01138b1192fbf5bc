using System;
using System.Text;
using Rebex.Security.Cryptography;
using Rebex.Utils;

internal static class Tls13Constants
{
	public const string UninitializedExtensionMessage = "Invalid (uninitialized) extension.";

	/// <summary>
	/// The error message if a fragment arrives before the existing handshake has ended.
	/// </summary>
	public const string KeyChangeMessage = "Handshake messages MUST NOT span key changes.";

	public const int SecretLength = 32;
	public const int HashLength = 32;
	public const byte PaddingValue = 0;

	public const string HelloRetryRequestLabel = "HelloRetryRequest";
	public const string Tls13LabelPrefix = "tls13 ";
	public const string ClientEarlyTrafficLabel = "c e traffic";
	public const string ClientHandshakeTrafficLabel = "c hs traffic";
	public const string ServerHandshakeTrafficLabel = "s hs traffic";
	public const string ClientApplicationTrafficLabel = "c ap traffic";
	public const string ServerApplicationTrafficLabel = "s ap traffic";
	public const string TrafficUpdateLabel = "traffic upd";
	public const string DerivedLabel = "derived";
	public const string KeyLabel = "key";
	public const string IvLabel = "iv";
	public const string FinishedLabel = "finished";
	public const string ResBinderLabel = "res binder";
	public const string ResMasterLabel = "res master";
	public const string ResumptionLabel = "resumption";

	public static readonly byte[] SentinelWithFlagSet = new byte[] { 68, 79, 87, 78, 71, 82, 68, 1 };
	public static readonly byte[] SentinelWithFlagClear = new byte[] { 68, 79, 87, 78, 71, 82, 68, 0 };

	/// <summary>
	/// Random value from ServerHello for HelloRetryRequest.
	/// </summary>
	public static byte[] HelloRetryRequestHash = HashingAlgorithm.ComputeHash(HashingAlgorithmId.SHA256, Encoding.ASCII.GetBytes(HelloRetryRequestLabel));

	#region HKDF constants

	[ReadOnlyField]
	private static HkdfLabel clientEarlyTrafficSecret = new HkdfLabel("tls13 c e traffic");
	[ReadOnlyField]
	private static HkdfLabel clientHandshakeTrafficSecret = new HkdfLabel("tls13 c hs traffic");
	[ReadOnlyField]
	private static HkdfLabel serverHandshakeTrafficSecret = new HkdfLabel("tls13 s hs traffic");
	[ReadOnlyField]
	private static HkdfLabel clientApplicationTrafficSecret = new HkdfLabel("tls13 c ap traffic");
	[ReadOnlyField]
	private static HkdfLabel serverApplicationTrafficSecret = new HkdfLabel("tls13 s ap traffic");
	[ReadOnlyField]
	private static HkdfLabel trafficUpdateSecret = new HkdfLabel("tls13 traffic upd");
	[ReadOnlyField]
	private static HkdfLabel derivedSecret = new HkdfLabel("tls13 derived");
	[ReadOnlyField]
	private static HkdfLabel keySecret = new HkdfLabel("tls13 key");
	[ReadOnlyField]
	private static HkdfLabel ivSecret = new HkdfLabel("tls13 iv");
	[ReadOnlyField]
	private static HkdfLabel finishedSecret = new HkdfLabel("tls13 finished");
	[ReadOnlyField]
	private static HkdfLabel resBinderSecret = new HkdfLabel("tls13 res binder");
	[ReadOnlyField]
	private static HkdfLabel resMasterSecret = new HkdfLabel("tls13 res master");
	[ReadOnlyField]
	private static HkdfLabel resumptionSecret = new HkdfLabel("tls13 resumption");

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ClientEarlyTrafficSecret => clientEarlyTrafficSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ClientHandshakeTrafficSecret => clientHandshakeTrafficSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ServerHandshakeTrafficSecret => serverHandshakeTrafficSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ClientApplicationTrafficSecret => clientApplicationTrafficSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ServerApplicationTrafficSecret => serverApplicationTrafficSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel TrafficUpdateSecret => trafficUpdateSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel DerivedSecret => derivedSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel KeySecret => keySecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel IvSecret => ivSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel FinishedSecret => finishedSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ResBinderSecret => resBinderSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ResMasterSecret => resMasterSecret;

	/// <summary>
	/// The crossponding HKDF value.
	/// </summary>
	public static HkdfLabel ResumptionSecret => resumptionSecret;

	#endregion
}
