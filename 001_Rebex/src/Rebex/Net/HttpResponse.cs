/*
 * Read parses the answer byte by byte, so nothing past the header is consumed before a body reader
 * takes over. It skips interim 1xx answers, collects header fields through a WebHeaderAdapter,
 * then picks one body reader and keeps the whole decoded body in memory. ContentLength and
 * GetResponseStream both work from that array.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace Rebex.Net
{
	/// <summary>
	/// An HTTP/1.1 response read whole from the connection: status line, header fields (mirrored into
	/// the framework's collection by WebHeaderAdapter) and the body by Content-Length, chunked, or up
	/// to the end of the connection.
	/// </summary>
	public class HttpResponse : WebResponse
	{
		private readonly WebHeaderCollection headers = new WebHeaderCollection();
		private readonly Uri uri;
		private byte[] body;

		private HttpResponse(Uri uri)
		{
			this.uri = uri;
		}

		public HttpStatusCode StatusCode { get; private set; }

		public string StatusDescription { get; private set; }

		public override Uri ResponseUri => uri;

		public override WebHeaderCollection Headers => headers;

		public override long ContentLength
		{
			get { return body.Length; }
			set { throw new NotSupportedException(); }
		}

		public override string ContentType
		{
			get { return headers[HttpResponseHeader.ContentType]; }
			set { throw new NotSupportedException(); }
		}

		public override Stream GetResponseStream()
		{
			// Each call returns a new read-only stream that starts at the beginning of the same
			// body.
			return new MemoryStream(body, false);
		}

		internal static HttpResponse Read(Stream connection, Uri uri, string method)
		{
			var response = new HttpResponse(uri);
			HttpHeaders fields = new WebHeaderAdapter(response.headers);
			string status;
			// Repeats for each 1xx status, such as 100 Continue, until a final status line
			// arrives.
			do
			{
				status = ReadLine(connection);
				// Splitting into at most three parts keeps a reason phrase with spaces whole:
				// "HTTP/1.1 404 Not Found" gives 404 and "Not Found".
				string[] parts = status.Split(new[] { ' ' }, 3);
				int code;
				if (parts.Length < 2 || !parts[0].StartsWith("HTTP/", StringComparison.Ordinal) || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out code))
					throw new IOException("Invalid HTTP status line: " + status);
				response.StatusCode = (HttpStatusCode)code;
				response.StatusDescription = parts.Length > 2 ? parts[2] : "";
				// Drops the fields of an interim answer so only the final answer's fields remain.
				fields.Clear();
				for (string line = ReadLine(connection); line.Length > 0; line = ReadLine(connection))
				{
					int colon = line.IndexOf(':');
					// Lines with no colon, or with a colon as their first character, are skipped.
					if (colon > 0)
						fields.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
				}
			}
			while ((int)response.StatusCode / 100 == 1);

			int statusCode = (int)response.StatusCode;
			// HEAD, 204 and 304 have no body whatever the headers say. Otherwise chunked encoding
			// wins over Content-Length, and with neither header the body runs to the end of the
			// connection.
			if (method == "HEAD" || statusCode == 204 || statusCode == 304)
				response.body = new byte[0];
			else if ((fields["Transfer-Encoding"] ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
				response.body = ReadChunked(connection);
			else if (fields["Content-Length"] != null)
				response.body = ReadExactly(connection, long.Parse(fields["Content-Length"], NumberStyles.None, CultureInfo.InvariantCulture));
			else
				response.body = ReadToEnd(connection);
			return response;
		}

		private static byte[] ReadChunked(Stream connection)
		{
			var content = new MemoryStream();
			while (true)
			{
				string sizeLine = ReadLine(connection);
				int semicolon = sizeLine.IndexOf(';');
				// The chunk size is hex, and any extension after ';' is ignored: "1a;x=y" gives 26
				// bytes.
				long size = long.Parse(semicolon < 0 ? sizeLine.Trim() : sizeLine.Substring(0, semicolon).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
				if (size == 0)
					break;
				byte[] chunk = ReadExactly(connection, size);
				content.Write(chunk, 0, chunk.Length);
				// Consumes the line end that follows each chunk's data.
				ReadLine(connection);
			}
			// trailer fields
			while (ReadLine(connection).Length > 0)
			{
			}
			return content.ToArray();
		}

		private static byte[] ReadExactly(Stream connection, long length)
		{
			byte[] buffer = new byte[length];
			int offset = 0;
			while (offset < buffer.Length)
			{
				// Read may return fewer bytes than asked for, so the loop continues until the
				// buffer is full.
				int read = connection.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0)
					throw new IOException("The connection was closed before the whole response arrived.");
				offset += read;
			}
			return buffer;
		}

		private static byte[] ReadToEnd(Stream connection)
		{
			var content = new MemoryStream();
			connection.CopyTo(content);
			return content.ToArray();
		}

		private static string ReadLine(Stream connection)
		{
			var line = new StringBuilder();
			while (true)
			{
				int b = connection.ReadByte();
				// End of stream partway through a line, or before any byte, counts as a cut-off
				// response.
				if (b < 0)
					throw new IOException("The connection was closed before the whole response arrived.");
				if (b == '\n')
					break;
				// Carriage returns are dropped wherever they occur; each other byte becomes one
				// char of the same value.
				if (b != '\r')
					line.Append((char)b);
			}
			return line.ToString();
		}
	}
}
