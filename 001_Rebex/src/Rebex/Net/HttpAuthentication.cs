/*
 * Authentication scheme flags; Any is 0x1F, all five single bits combined.
 */
using System;

namespace Rebex.Net
{
	[Flags]
	internal enum HttpAuthentication
	{
		None = 0x0,
		Basic = 0x1,
		Digest = 0x2,
		Ntlm = 0x4,
		Kerberos = 0x8,
		Negotiate = 0x10,
		Any = 0x1F
	}
}
