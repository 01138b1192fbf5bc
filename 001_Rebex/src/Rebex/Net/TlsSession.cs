/*
 * Holds one connection's cached security data and runs a static, process-wide Hashtable cache of
 * these sessions keyed by string. Callers Reserve a key with a placeholder whose Id is null, later
 * Store the real session over it, and Lookup entries, which raises their use count and last-used
 * tick. RemoveExpired prunes entries by tick differences, all under the shared CacheLock.
 */
using System;
using System.Collections;

namespace Rebex.Net
{
	/// <summary>
	/// Security data cached for the connection identified by <see cref="TlsSession.Id"/>.
	/// </summary>
	public class TlsSession
	{
		private readonly Maybe<ResumableSession> _pskSessionTicket;

		private string _id;
		private int _lastUsed;
		private int _firstUsed;

		private byte[] _ID;
		private byte[] _masterSecret;
		private CertificateMessage _clientCertificate;
		private CertificateMessage _serverCertificate;

		private int _useCount;

		internal string Id { get { return _id; } }
		internal int LastUsedTick { get { return _lastUsed; } }
		internal int FirstUsedTick { get { return _firstUsed; } }
		/// <summary>
		/// The use count stops at Int32.MaxValue instead of wrapping negative, which would make a
		/// heavily used session look unused to RemoveExpired.
		/// </summary>
		internal void Touch()
		{
			if (_useCount < Int32.MaxValue)
				_useCount++;
			_lastUsed = Environment.TickCount;
		}

		private static Hashtable _cache = new Hashtable();
		private static int _lastRemoved = Environment.TickCount;

		internal static object CacheLock { get { return _cache.SyncRoot; } }

		internal static bool Contains(string key)
		{
			lock (CacheLock)
				return _cache.ContainsKey(key);
		}

		internal static void Store(string key, TlsSession session)
		{
			lock (CacheLock)
			{
				TlsSession ts = _cache[key] as TlsSession;
				// A placeholder from Reserve has a null Id, so it may be overwritten; only a real
				// session already stored under the key causes the exception.
				if (ts != null)
				{
					if (ts.Id != null)
						throw new ArgumentException("This session was already added into session cache.");
				}
				_cache[key] = session;
			}
		}

		internal static void Reserve(string key)
		{
			lock (CacheLock)
			{
				// Hashtable.Add throws if the key already exists, so reserving the same key twice
				// fails.
				_cache.Add(key, new TlsSession(null, null, null, null, null));
			}
		}

		internal static TlsSession Lookup(string key)
		{
			TlsSession ts = _cache[key] as TlsSession;

			if (ts != null)
				ts.Touch();

			return ts;
		}

		internal static string ToBase64NoPadding(byte[] data)
		{
			if (data == null || data.Length == 0)
				return null;

			string base64 = Convert.ToBase64String(data, 0, data.Length);
			// Padding is stripped, e.g. a single 0xFF byte encodes as "/w==" and is returned as
			// "/w".
			return base64.TrimEnd('=');
		}

		internal static void RemoveExpired()
		{
			lock (CacheLock)
			{
				int now = Environment.TickCount;
				// Tick differences use wrapping int subtraction, so intervals stay correct across
				// a TickCount rollover.
				int sinceRemove = now - _lastRemoved;
				if (sinceRemove < 60 * 1000)
					return; // last remove was less than 1 min ago

				if (_cache.Count < 100)
					return; // no need to remove anything

				_lastRemoved = now;

				ArrayList remove = new ArrayList();
				foreach (DictionaryEntry entry in _cache)
				{
					TlsSession session = (TlsSession)entry.Value;
					int sinceUse = now - session.LastUsedTick;
					// Sessions never resumed are dropped after 5 idle minutes; resumed ones get 30
					// idle minutes and at most 24 hours from creation.
					if (session.UseCount == 0)
					{
						if (sinceUse > 5 * 60 * 1000)
							remove.Add(entry.Key); // remove all sessions unused in 5 mins
					}
					else if (sinceUse > 30 * 60 * 1000)
					{
						// remove all sessions unused in 30 mins
						remove.Add(entry.Key);
					}
					else if (now - session.FirstUsedTick > (24 * 60 * 60 * 1000))
					{
						// remove all sessions older than 24h
						remove.Add(entry.Key);
					}
					else if (session.PskSessionTicket.Match(ss => ss.IsExpired, () => false))
					{
						remove.Add(entry.Key);
					}
				}
				// Keys are collected first and removed afterwards because changing a Hashtable
				// while enumerating it throws.
				foreach (string id in (string[])remove.ToArray(typeof(string)))
				{
					_cache.Remove(id);
				}
			}
		}
		internal byte[] IdBytes { get { return _ID; } }
		internal byte[] MasterSecret { get { return _masterSecret; } }
		internal CertificateMessage ClientCertificate { get { return _clientCertificate; } }
		internal CertificateMessage ServerCertificate { get { return _serverCertificate; } }
		internal int UseCount { get { return _useCount; } }

		internal TlsSession(string id, byte[] idBytes, byte[] masterSecret, CertificateMessage serverCertificate, CertificateMessage clientCertificate)
		{
			_id = id;
			// Both ticks start equal, and a zero use count puts a new session under the 5-minute
			// idle rule.
			_lastUsed = _firstUsed = Environment.TickCount;

			_ID = idBytes;
			_masterSecret = masterSecret;
			_serverCertificate = serverCertificate;
			_clientCertificate = clientCertificate;
			_useCount = 0;

			_pskSessionTicket = Maybe<ResumableSession>.None;
		}
		internal TlsSession(ResumableSession pskSessionTicket)
			: this(null, null, null, null, null)
		{
			_pskSessionTicket = pskSessionTicket;
		}
		internal Maybe<ResumableSession> PskSessionTicket { get { return _pskSessionTicket; } }
		internal bool HasPskTicket { get { return PskSessionTicket.HasValue; } }
	}
}
