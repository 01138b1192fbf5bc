using System;
using System.Collections.Generic;
using Rebex;
using Rebex.Net;
using Rebex.Security.Cryptography;

internal class SessionAuthenticator
{
    private readonly object sync;

    // assumed maximum session cache timeout [milliseconds]
    private const int assumed_max_cache_timeout = 900000;

    // host:port:user -> (credentials hash -> (resource folder -> tick count))
    private readonly BoundedCache<string, BoundedCache<string, Dictionary<string, int>>> auth_sessions;

    private readonly HttpRequestCreator http_client;

    public SessionAuthenticator(HttpRequestCreator http_client)
    {
        this.http_client = http_client;
        sync = new object();
        auth_sessions = new BoundedCache<string, BoundedCache<string, Dictionary<string, int>>>(assumed_max_cache_timeout);
    }

    public bool IsPreAuthenticated(
        string user,
        string password,
        string host,
        int port,
        string resource)
    {
        lock (sync)
        {
            // get list of authenticated resources for the server+port+user

            string host_port_user = HashedHostPortUser(user, host, port);

            BoundedCache<string, Dictionary<string, int>> pool_auths = auth_sessions.Get(host_port_user);
            if (pool_auths == null)
            {
                return false;
            }

            // get entries for hashed credentials

            string auth_id = Convert.ToBase64String(HashingAlgorithm.ComputeHash(HashingAlgorithmId.SHA1, EncodingTools.UTF8.GetBytes(host_port_user + password)));

            Dictionary<string, int> user_auths = pool_auths.Get(auth_id);
            if (user_auths == null)
            {
                return false;
            }

            // inspect the cache for resources that are valid for this request+server+port+user+pass and have enough 
            // time left before expiration for the request to succeed

            int now = Environment.TickCount;

            foreach (KeyValuePair<string, int> cache_entry in user_auths)
            {
                // is this one recent enough?
                if (unchecked(now - cache_entry.Value) <= assumed_max_cache_timeout)
                {
                    // fits the resource restriction?
                    if (resource.StartsWith(cache_entry.Key))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    // remember the known-working user/server/resource combination to preauthenticate next time around.
    public void MarkPreAuthenticated(
        string user,
        string password,
        string host,
        int port,
        string resource)
    {
        lock (sync)
        {
            string host_port_user = HashedHostPortUser(user, host, port);

            BoundedCache<string, Dictionary<string, int>> auth_pool = auth_sessions.Get(host_port_user);
            if (auth_pool == null)
            {
                auth_pool = auth_sessions.AddOrUpdate(host_port_user, new BoundedCache<string, Dictionary<string, int>>(assumed_max_cache_timeout));
            }

            // get entries for hashed credentials

            string auth_id = Convert.ToBase64String(HashingAlgorithm.ComputeHash(HashingAlgorithmId.SHA1, EncodingTools.UTF8.GetBytes(host_port_user + password)));

            Dictionary<string, int> user_auths = auth_pool.Get(auth_id);
            if (user_auths == null)
            {
                user_auths = auth_pool.AddOrUpdate(auth_id, new Dictionary<string, int>());
            }

            // NOTE: we remember the containing folder of the requested resource, e.g. '/webdav/folder/' if 'resource' is '/webdav/folder/page.html'
            string safe_containing_directory = GetSafeParentResource(resource);
            user_auths[safe_containing_directory] = Environment.TickCount;

            http_client.Log(LogLevel.Debug, "HTTP",
                "User '{0}' pre-authenticated for '{1}:{2}{3}'.", user, host, port, safe_containing_directory);
        }
    }

    // Create a cache key for host, port and user.
    private static string HashedHostPortUser(string user, string host, int port)
    {
        return StringFormatter.Format("{0}:{1}:{2}", host, port, user);
    }

    private static string GetSafeParentResource(string resource)
    {
        int length = resource.Length;
        if (length == 0 || resource == "/")
            return resource;

        // this moves from e.g. '../some/url/dir' to '../some/url/'
        int last = resource.LastIndexOf('/');
        if (last < 0)
        {
            return string.Empty;
        }

        return resource.Substring(0, last + 1);
    }

    public void ClearSessionCache()
    {
        try
        {
            lock (sync)
            {
                this.auth_sessions.Clear();
            }
        }
        catch (Exception ex)
        {
            http_client.Log(LogLevel.Error, "HTTP", "Exception occurred while discarding HTTP session cache. {0}", ex);
            // eat the exception
        }
    }
}
