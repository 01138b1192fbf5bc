/*
 * Builds an indented, line-based text dump in a StringBuilder from name=value properties, byte
 * fields in a chosen format, flat lists in <a, b> form and nested blocks. The current indent is
 * state shared by every write method and is changed by Indent and Unindent. WriteHeader opens
 * "name<" and indents, and Finish unindents and closes with an indented ">", so each header needs
 * exactly one Finish.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal class DumpWriter
{
    /// <summary>
    /// Chooses how WriteBytesCore renders a byte segment; None is not rendered and makes it throw.
    /// </summary>
    public enum ValueFormat
    {
        None = 0,

        Length,

        Hex,

        Base64,

        Utf8,
    }

    /// <summary>
    /// Two spaces; Indent appends this, so each level is c_identLength characters wide.
    /// </summary>
    private static readonly string s_int32 = new string(' ', 2);
    private const string c_null = "{NULL}";
    private const string c_empty = "{EMPTY}";
    private const int c_initialBuilderCapacity = 128;
    private const int c_identLength = 2;

    private readonly StringBuilder _builder;
    /// <summary>
    /// Floor for Unindent, so the indent never shrinks below its starting width; for example,
    /// initialIdent 1 keeps at least two spaces.
    /// </summary>
    private readonly int _minimalIdentLength;
    private string _ident;

    public DumpWriter()
        : this(1)
    {
    }

    /// <summary>
    /// initialIdent counts levels, not spaces: 3 gives a six-space starting indent, and a negative
    /// value throws.
    /// </summary>
    public DumpWriter(int initialIdent)
    {
        if (initialIdent < 0)
            throw ArgumentErrors.OutOfRange(nameof(initialIdent), initialIdent, "Argument must not be negative number.");

        _builder = new StringBuilder(c_initialBuilderCapacity);
        _minimalIdentLength = initialIdent * c_identLength;
        _ident = initialIdent != 0 ? new string(' ', _minimalIdentLength) : string.Empty;
    }

    public void WriteIndent()
    {
        _builder.Append(_ident);
    }

    public void WriteLine()
    {
        _builder.Append('\n');
    }

    public void WriteValue(object value)
    {
        if (value == null)
        {
            _builder.Append(c_null);
            return;
        }

        _builder.Append(value);
    }

    public void WriteIndentedValue(object text)
    {
        WriteIndent();
        WriteValue(text);
    }

    public void WriteValueLine(object text)
    {
        WriteIndentedValue(text);
        WriteLine();
    }

    public void WriteAssignmentPrefix(string name, object value)
    {
        WriteIndent();
        _builder.Append(name);
        _builder.Append('=');
        _builder.Append(value ?? c_null);
    }

    public void WriteProperty(string name, object value)
    {
        WriteAssignmentPrefix(name, value);
        WriteLine();
    }

    public void WriteBytesValue(string name, ByteSegment<byte> bytes, ValueFormat mode)
    {
        WriteBytesCore(name, bytes, mode, true);
    }

    public void WriteBytesCore(string name, ByteSegment<byte> bytes, ValueFormat mode, bool writeIdent)
    {
        if (writeIdent)
            WriteIndent();

        _builder.Append(name);
        _builder.Append('=');

        // Length writes only the size, so a 32-byte segment becomes byte[32]. Hex uses
        // BitConverter's dash-separated pairs such as 0A-FF. An empty segment in Hex, Base64 or
        // Utf8 becomes {EMPTY}.
        switch (mode)
        {
            case ValueFormat.Length:
                _builder.Append("byte[");
                _builder.Append(bytes.Count);
                _builder.Append(']');
                break;
            case ValueFormat.Hex:
                _builder.Append(bytes.IsEmpty ? c_empty : BitConverter.ToString(bytes.Array, bytes.Offset, bytes.Count));
                break;
            case ValueFormat.Base64:
                _builder.Append(bytes.IsEmpty ? c_empty : Convert.ToBase64String(bytes.Array, bytes.Offset, bytes.Count));
                break;
            case ValueFormat.Utf8:
                _builder.Append(bytes.IsEmpty ? c_empty : Encoding.UTF8.GetString(bytes.Array, bytes.Offset, bytes.Count));
                break;
            // None and any undefined value end up here and throw ArgumentException.
            default:
                throw new ArgumentException(nameof(mode));
        }
    }

    public void WriteBytesProperty(string name, ByteSegment<byte> bytes, ValueFormat mode)
    {
        WriteBytesLine(name, bytes, mode, true);
    }

    public void WriteBytesLine(string name, ByteSegment<byte> bytes, ValueFormat mode, bool writeIdent)
    {
        WriteBytesCore(name, bytes, mode, writeIdent);
        WriteLine();
    }

    public void WriteList<T>(string text, IEnumerable<T> items)
    {
        WriteFormattedList(text, items, item => item.ToString());
    }

    public void WriteFormattedList<T>(string text, IEnumerable<T> items, Func<T, string> typeGetter)
    {
        WriteIndent();
        _builder.Append(text);
        _builder.Append("=<");
        // A separator goes before every element except the first, giving name=<a, b, c>, and
        // name=<> when there are no items.
        var first = true;
        foreach (var item in items)
        {
            if (!first)
                WriteValue(", ");

            first = false;

            _builder.Append(typeGetter(item));
        }

        WriteValue(">\n");
    }

    public void WriteNestedList<T>(string text, IEnumerable<T> items, Action<T> writeIdentWith)
    {
        WriteIndent();
        _builder.Append(text);
        _builder.Append('=');
        // A fresh enumerator checks for at least one element, so a non-empty sequence is
        // enumerated twice; an empty one prints name={EMPTY} on one line.
        if (!items.GetEnumerator().MoveNext())
        {
            WriteValue(c_empty);
            WriteValue('\n');
            return;
        }
        WriteValue("<\n");
        Indent();
        // The deeper indent is written before each item, and the callback writes the rest of that
        // item's output; its own header/Finish pair keeps any further nesting aligned.
        foreach (var item in items)
        {
            WriteIndent();
            writeIdentWith(item);
        }
        Unindent();
        WriteIndent();

        WriteValue(">\n");
    }

    public void WriteOpenTag(string name)
    {
        _builder.Append(name);
        _builder.Append('<');
    }

    public DumpWriter WriteCloseTag()
    {
        WriteValue(">\n");
        return this;
    }

    /// <summary>
    /// No indent is written before the name; callers such as WriteNestedList write it first.
    /// </summary>
    public void WriteHeader(string name)
    {
        _builder.Append(name);
        _builder.Append("<\n");

        Indent();
    }

    public DumpWriter Finish()
    {
        Unindent();
        WriteIndent();
        _builder.Append(">\n");

        return this;
    }

    public void Indent()
    {
        _ident += s_int32;
    }

    public void Unindent()
    {
        // Stops at _minimalIdentLength, so an extra Finish or Unindent cannot go below the
        // starting level.
        if (_ident.Length <= _minimalIdentLength)
            return;

        _ident = _ident.Substring(0, _ident.Length - c_identLength);
    }

    public override string ToString()
    {
        var builderLength = _builder.Length;
        // Only the last character is checked, so at most one trailing newline is left out of the
        // result; the builder itself is unchanged.
        for (var i = 0; builderLength > i; ++i)
        {
            if (_builder[_builder.Length - 1] == '\n')
                return _builder.ToString(0, _builder.Length - 1);
        }

        return _builder.ToString();
    }
}
