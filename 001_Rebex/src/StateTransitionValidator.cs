using System;
using System.Collections.Generic;

internal class StateTransitionValidator : HandshakeStateStore
{
	private static readonly Dictionary<CertificateProfile, List<CertificateProfile>> allowedTransitions = new Dictionary<CertificateProfile, List<CertificateProfile>>
	{
		{
			CertificateProfile.ywuy,
			new List<CertificateProfile>()
		},
		{
			CertificateProfile.ywvh,
			new List<CertificateProfile>()
		},
		{
			CertificateProfile.ywuz,
			new List<CertificateProfile>
			{
				CertificateProfile.ywva,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywva,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvb,
				CertificateProfile.ywva,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywvb,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvd,
				CertificateProfile.ywvc,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywvd,
			new List<CertificateProfile>
			{
				CertificateProfile.ywve,
				CertificateProfile.ywvf,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywve,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvf,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywvf,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvc,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywvc,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvg,
				CertificateProfile.ywvh
			}
		},
		{
			CertificateProfile.ywvg,
			new List<CertificateProfile>
			{
				CertificateProfile.ywvg,
				CertificateProfile.ywvh
			}
		}
	};

	public bool IsTransitionAllowed(CertificateProfile oldProfile, CertificateProfile newProfile)
	{
		if (allowedTransitions.TryGetValue(oldProfile, out var value))
		{
			return value.Contains(newProfile);
		}
		return false;
	}

	public bool IsTransitionAllowed(IMessageTree oldState, IMessageTree newState)
	{
		if (oldState == null)
		{
			throw new ArgumentNullException("oldState");
		}
		if (newState == null)
		{
			throw new ArgumentNullException("newState");
		}
		return IsTransitionAllowed(oldState.Owner, newState.Owner);
	}
}
