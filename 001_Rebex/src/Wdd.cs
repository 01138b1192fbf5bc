/*
 * Connects a third-party HTTP component to the standard WebRequest system and builds URL-encoded
 * form bodies. WebHeaderAdapter starts from an existing WebHeaderCollection's headers, then copies
 * every later add, set or clear back into that collection. HttpWebRequestCreator is a single
 * shared object that the WebRequest system can call; it passes each URI to the creator stored by
 * Register and throws until one is stored. FormEncoder walks name-value pairs once, either writing
 * the encoded bytes to a stream or adding up their length, so the two results always match.
 */
using System;
using System.Text;

using System.Net;
using System.Net.Cache;

using System.IO;

using System.Collections.Specialized;

/// <summary>
/// Mirrors header changes into a WebHeaderCollection.
/// </summary>
internal class WebHeaderAdapter : Rebex.Net.HttpHeaders
{
    /// <summary>
    /// The collection that receives every header change made after construction; the adapter does
    /// not own it.
    /// </summary>
    readonly WebHeaderCollection target;
    /// <summary>
    /// Stays false while the constructor copies the initial headers, so the overrides skip the
    /// target during that copy.
    /// </summary>
    readonly bool logging;


    /// <summary>
    /// logging is set only after the copy loop, so headers read from cz are loaded without being
    /// written back into cz.
    /// </summary>
    public WebHeaderAdapter(WebHeaderCollection cz)
    {
        target = cz;
        foreach (var header in cz.AllKeys)
        {
            Add(header, cz[header]);
        }
        logging = true;
    }

    #region Overrides

    /// <summary>
    /// Appends rather than replaces, so adding an existing name keeps the earlier value as well.
    /// </summary>
    protected override void AddHeader(string name, string value)
    {
        if (!logging)
            return;
        target.Add(name, value);
    }

    protected override void SetHeader(string name, string value)
    {
        if (!logging)
            return;
        target[name] = value;
    }

    protected override void ClearHeaders()
    {
        if (!logging)
            return;
        target.Clear();
    }

    #endregion
}


/// <summary>
/// Registrator of the .NET Framework.
/// </summary>
internal class HttpWebRequestCreator : IWebRequestCreate
{
    /// <summary>
    /// Set once by the static constructor and never reassigned, so every caller shares one creator
    /// slot.
    /// </summary>
    static HttpWebRequestCreator instance;


    private HttpWebRequestCreator()
    {
    }


    static HttpWebRequestCreator()
    {
        instance = new HttpWebRequestCreator();

    }

    /// <summary>
    /// Gets the single instance of the creator.
    /// </summary>
    public static HttpWebRequestCreator Instance
    {
        get { return HttpWebRequestCreator.instance; }
    }

    // Fields
    Rebex.Net.HttpRequestCreator creator = null;


    #region IWebRequestCreate

    /// <summary>
    /// Creates instance of HttpWebRequestHandler for given uri
    /// </summary>
    /// <param name="uri">URI</param>
    /// <returns>Request</returns>
    WebRequest IWebRequestCreate.Create(Uri uri)
    {
        // Request creation fails until Register has stored a creator.
        if (creator == null)
            throw new InvalidOperationException("Call HttpRequestCreator.Register first.");

        return creator.Create(uri);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Sets the creator that handles the requests.
    /// </summary>
    /// <param name="value">HttpRequestCreator instance</param>
    internal void Register(Rebex.Net.HttpRequestCreator value)
    {
        // A later call replaces the earlier creator, and the change affects every user of
        // Instance.
        creator = value;
    }

    #endregion
}

/// <summary>
///Internal methods required to deal with the data.
/// </summary>
internal static class FormEncoder
{
    // Methods

    /// <summary>
    /// Writes the collection to stream.
    /// </summary>
    /// <param name="values">Collection of name-value pairs.</param>
    /// <param name="stream">Destination stream.</param>
    /// <param name="encoding">Encoding.</param>
    internal static void WriteForm(NameValueCollection values, Stream stream,Encoding encoding)        {
        if (values == null)
        {
            throw new ArgumentNullException("values");
        }
        if (stream == null)
        {
            throw new ArgumentNullException("stream");
        }
        if (!stream.CanWrite)
        {
            throw new ArgumentException("Stream is not writeable.");
        }
        // An empty collection writes nothing, which matches the zero that GetFormLength returns.
        if (values.Count == 0)
        {
            return; 
        }
        // Separators are written as single raw bytes, while names and values are URL-encoded with
        // the given encoding.
        WalkItems(values, 
            delegate(char ch)
            {
                stream.WriteByte((byte)ch);
            },
            delegate(string text)
            {
                byte[] buffer = EncodeToBytes(text,encoding); if (buffer != null) stream.Write(buffer, 0, buffer.Length); });
    }
    /// <summary>
    /// Get the length of the content
    /// </summary>
    /// <param name="values">Collection that contains content of serialized data.</param>
    /// <param name="encoding">Encoding.</param>
    /// <returns>Number of bytes required to store the data with specified encoding.</returns>
    internal static long GetFormLength(NameValueCollection values,Encoding encoding)        {
        if (values == null)
            throw new ArgumentNullException("values");

        if (values.Count == 0)
            return 0;

        long length = 0;
        // Uses the same walk as WriteForm, so the count equals the number of bytes WriteForm would
        // write. For a="x y" and b="1" the output is a=x+y&b=1, so the result is 9.
        WalkItems(values,
            delegate(char ch)
            {
                length++;
            },
            delegate(string text)
            {
                byte[] buffer = EncodeToBytes(text,encoding);
                if (buffer != null)
                    length += buffer.Length;
            });
        return length;
    }

    /// <summary>
    /// Puts '&amp;' before every pair except the first and '=' between each name and its value, in
    /// the collection's index order.
    /// </summary>
    private static void WalkItems(NameValueCollection values, Action<char> charHandler, Action<string> stringHandler)
    {
        for (int i = 0; i < values.Count; i++)
        {
            if (i > 0)
                charHandler('&');

            stringHandler(values.GetKey(i));
            charHandler('=');

            stringHandler(values[i]);
        }
    }

    /// <summary>
    /// URL-encode the string using the specified encoding.
    /// </summary>
    /// <param name="text">Text to encode</param>
    /// <param name="encoding">Encoding</param>
    public static byte[] EncodeToBytes(string text,Encoding encoding)
    {
        if (text == null)
            return null;

        // Encodes the text to bytes first, so characters outside ASCII are escaped one byte at a
        // time.
        byte[] bytes = encoding.GetBytes(text);
        return UrlEncode(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// URL-encodes an array of bytes.
    /// </summary>
    private static byte[] UrlEncode(byte[] bb, int offset, int count)
    {
        // Returns the input array unchanged when there is nothing to encode, and the same happens
        // below when no byte needs escaping.
        if (count <= 0)
            return bb;

        // count spaces and invalid characters
        int spaceCount = 0;
        int invalidCount = 0;
        int record_count;


        for (record_count = 0; record_count < count; record_count++)
        {
            char ch = (char)bb[offset + record_count];

            if (ch == ' ')
                spaceCount++;

            else if (!IsValidChar(ch))
                invalidCount++;
        }

        if (spaceCount == 0 && invalidCount == 0)
            return bb;

        // A space stays one byte as '+', while each escaped byte grows from one to three. For "a
        // b/" (4 bytes, 1 escaped) the buffer holds 6 bytes: a+b%2f.
        byte[] encoded = new byte[count + invalidCount * 2];


        int pos = 0;
        for (record_count = 0; record_count < count; record_count++)
        {
            byte b = bb[offset + record_count];
            char ch = (char)b;

            // Allowed characters are tested before space, but a space is never allowed, so it
            // still reaches the '+' branch.
            if (IsValidChar(ch))
            {
                encoded[pos++] = b;
            }
            else if (ch == ' ')
            {
                encoded[pos++] = (byte)'+';
            }
            else
            {
                encoded[pos++] = (byte)'%';
                // Writes the high nibble and then the low one. For 0xC3 the output is %c3.
                encoded[pos++] = (byte)CodeToDigit((b >> 4) & 15);
                encoded[pos++] = (byte)CodeToDigit((b) & 15);
            }
        }

        return encoded;
    }

    // Methods
    private static char CodeToDigit(int code)
    {
        if (code <= 9)
            return (char)(code + 48);

        // Values 10 to 15 map to the lowercase letters a to f.
        return (char)((code - 10) + 97);
    }

    private static bool IsValidChar(char c)
    {

        // Bytes above 127 become chars outside these ranges, so they are always percent-escaped.
        if (((c >= 'a') && (c <= 'z')) || ((c >= 'A') && (c <= 'Z')) || ((c >= '0') && (c <= '9')))
        {
            return true;
        }
        switch (c)
        {
            case '!':
            case '\'':
            case '(':
            case ')':
            case '*':
            case '-':
            case '.':
            case '_':
                return true;
        }
        return false;
    }
}
