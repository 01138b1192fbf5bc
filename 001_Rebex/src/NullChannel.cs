/*
 * Shared counter whose CountAsync always completes at once with zero.
 */
using System.Threading.Tasks;

internal class NullChannel : IAsyncCounter {

    static readonly NullChannel instance = new NullChannel();
    public static NullChannel Instance => instance;

    public Task<int> CountAsync() {
        return TaskExtensions2.FromResult(0);
    }
}
