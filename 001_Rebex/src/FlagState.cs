/// <summary>
/// Holds one boolean fixed at construction; WithFlag returns this same instance when the value
/// already matches, and a new one only when it differs.
/// </summary>
internal class FlagState
{
    private bool flag;

    public FlagState(bool flag)
    {
        Flag = flag;
    }

    public bool Flag
    {
        get
        {
            return flag;
        }
        private set
        {
            flag = value;
        }
    }

    public FlagState WithFlag(bool flag)
    {
        if (Flag != flag)
        {
            return new FlagState(flag);
        }

        return this;
    }
}
