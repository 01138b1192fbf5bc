/*
 * Checks whether the handshake may move from one profile to another, using a fixed table of
 * allowed successors. For example, Profile3 to Profile4 is allowed, but Profile3 to Profile6 is
 * not.
 */
using System;
using System.Collections.Generic;

internal class StateTransitionValidator : HandshakeStateStore
{
	/// <summary>
	/// Profile0 and Profile9 list no successors, so nothing may follow them. Every other profile
	/// may move to Profile9. Profile2 and Profile8 may also repeat themselves.
	/// </summary>
	private static readonly Dictionary<CertificateProfile, List<CertificateProfile>> allowedTransitions = new Dictionary<CertificateProfile, List<CertificateProfile>>
	{
		{
			CertificateProfile.Profile0,
			new List<CertificateProfile>()
		},
		{
			CertificateProfile.Profile9,
			new List<CertificateProfile>()
		},
		{
			CertificateProfile.Profile1,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile2,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile2,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile3,
				CertificateProfile.Profile2,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile3,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile5,
				CertificateProfile.Profile4,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile5,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile6,
				CertificateProfile.Profile7,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile6,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile7,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile7,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile4,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile4,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile8,
				CertificateProfile.Profile9
			}
		},
		{
			CertificateProfile.Profile8,
			new List<CertificateProfile>
			{
				CertificateProfile.Profile8,
				CertificateProfile.Profile9
			}
		}
	};

	public bool IsAllowed(CertificateProfile oldProfile, CertificateProfile newProfile)
	{
		// A profile missing from the table yields false instead of throwing.
		if (allowedTransitions.TryGetValue(oldProfile, out var value))
		{
			return value.Contains(newProfile);
		}
		return false;
	}

	/// <summary>
	/// Compares the states by their Owner profile only, so two state objects with the same Owner
	/// are treated alike.
	/// </summary>
	public bool IsAllowed(IMessageTree oldState, IMessageTree newState)
	{
		if (oldState == null)
		{
			throw new ArgumentNullException("oldState");
		}
		if (newState == null)
		{
			throw new ArgumentNullException("newState");
		}
		return IsAllowed(oldState.Owner, newState.Owner);
	}
}
