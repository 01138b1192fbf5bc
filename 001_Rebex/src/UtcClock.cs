/// <summary>
/// Hands out one delegate that reads DateTime.UtcNow, created once in the static constructor;
/// callers get the current UTC time by invoking what GetUtcNow returns.
/// </summary>
internal class UtcClock
{
    private static readonly System.Func<System.DateTime> utcNowProvider;

    public static System.Func<System.DateTime> GetUtcNow() => utcNowProvider;

    private static System.Func<System.DateTime> cachedUtcNow;

    static UtcClock()
    {
        if (cachedUtcNow is null)
        {
            cachedUtcNow = new System.Func<System.DateTime>(ReadUtcNow);
        }

        utcNowProvider = cachedUtcNow;
    }

    private static System.DateTime ReadUtcNow() => System.DateTime.UtcNow;
}
