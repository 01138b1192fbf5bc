/*
 * Extension helpers that total the encoded length of a sequence of certificate entries and test
 * whether TLS parameters carry every bit of a given option.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rebex.Net;


internal static class CertificateEntryExtensions {

	public static int TotalEntryLength(this IEnumerable<CertificateEntry> certificateEntries) {
		if (certificateEntries == null) throw new ArgumentNullException("certificateEntries");
		return certificateEntries.Aggregate(0, (total, entry) => {
			ByteSegment<byte> data = entry.GetEntryData();
			// For each entry, 3 plus data length plus 2 plus extensions length is added; 100 data
			// bytes and 4 extension bytes add 109.
			return total + 3 + data.Count + 2 + entry.GetExtensionsLength();
		});
	}


	public static bool HasOption(this TlsParameters parameters, TlsOptions option) {
		if (parameters == null) throw new ArgumentNullException("parameters");
		return (parameters.Options & option) == option;
	}

}
