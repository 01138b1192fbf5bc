/*
 * Wraps a server host name string with an IsSet flag, so a default instance can be told apart from
 * a named one. The constructor and the implicit conversion from string refuse null or empty names.
 * Converting back to string throws on an unset instance.
 */
using System;

internal struct ServerName2 : IEquatable<ServerName2>
{
    private bool isSet;
    private string value;
    public ServerName2(string name) : this()
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("name");
        }
        this.Value = name;
        this.IsSet = true;
    }

    public bool IsSet
    {
        get
        {
            return this.isSet;
        }
        private set
        {
            this.isSet = value;
        }
    }

    public string Value
    {
        get
        {
            return this.value;
        }
        private set
        {
            this.value = value;
        }
    }

    public int Length
    {
        get
        {
            // A default instance has a null Value, so reading Length on it throws.
            return this.Value.Length;
        }
    }

    public static implicit operator string(ServerName2 serverName)
    {
        if (!serverName.IsSet)
        {

            throw new ArgumentException("serverName");
        }
        return serverName.Value;
    }

    public static implicit operator ServerName2(string serverName)
    {
        // Null or empty strings throw here as well, through the constructor.
        return new ServerName2(serverName);
    }

    public bool Equals(ServerName2 other)
    {
        // Two default instances compare equal. The static string.Equals used here is ordinal and
        // case-sensitive.
        return ((this.IsSet == other.IsSet) && string.Equals(this.Value, other.Value));
    }

    public override bool Equals(object obj)
    {
        if (object.ReferenceEquals(null, obj))
        {
            return false;
        }
        return ((obj is ServerName2) && this.Equals((ServerName2) obj));
    }

    public override int GetHashCode()
    {
        // A null Value hashes as 0, so all default instances share one hash.
        return (((this.IsSet.GetHashCode() * 0x18d) ^ ((this.Value == null) ? 0 : this.Value.GetHashCode())));
    }

    public override string ToString()
    {
        // Returns null for a default instance, whereas the implicit string conversion throws.
        return this.Value;
    }
}
