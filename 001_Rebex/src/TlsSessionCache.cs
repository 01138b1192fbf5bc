/*
 * Keeps TLS sessions under string keys in a bounded cache with a 600000 ms (ten-minute) timeout.
 */
using Rebex.Net;

internal class TlsSessionCache : BoundedCache<string, TlsSession>
{
    // 10 minutes usability
    private const int default_pool_cache_timeout = 600000;

    public TlsSessionCache()
        : base(default_pool_cache_timeout)
    { }
}
