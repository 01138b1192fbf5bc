/// <summary>
/// Stores a key's name, its extended setting and its usage mode, and turns them into a uint bit
/// mask. Name and IsExtended are set only by the constructors, while Mode can change later, which
/// also changes IsStrict and the computed flags.
/// </summary>
internal class KeyOptions
{

    public string Name
    {
        get
        {
            return name;
        }
        private set
        {
            name = value;
        }
    }

    private string name;

    public bool IsExtended
    {
        get
        {
            return isExtended;
        }
        private set
        {
            isExtended = value;
        }
    }

    private bool isExtended;

    public KeyUsage Mode
    {
        get
        {
            return mode;
        }
        set
        {
            mode = value;
        }
    }

    private KeyUsage mode;

    public bool IsStrict
    {
        get
        {
            return Mode == KeyUsage.KeyAgreement;
        }
    }

    /// <summary>
    /// Each setting adds its own bit: an extended KeyAgreement key gives 512 | 32 = 544, and a key
    /// with neither gives 0.
    /// </summary>
    public uint ComputeFlags()
    {
        uint a = 0;
        if (IsExtended)
        {
            a = a | 512;
        }
        if (Mode == KeyUsage.KeyAgreement)
        {
            a = a | 32;
        }
        return a;
    }

    /// <summary>
    /// Defaults to a key that is not extended and is used for Encryption.
    /// </summary>
    public KeyOptions(string name) : this(name, false, KeyUsage.Encryption)
    {
    }

    public KeyOptions(string name, KeyUsage mode) : this(name, false, mode)
    {
    }

    public KeyOptions(string name, bool isExtended, KeyUsage mode)
    {
        Name = name;
        IsExtended = isExtended;
        Mode = mode;
    }

}
