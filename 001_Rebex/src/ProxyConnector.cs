/*
 * Takes a target endpoint and asynchronously yields an IConnectionInfo.
 */
using System.Net;
using System.Threading.Tasks;

internal delegate Task<IConnectionInfo> ProxyConnector(EndPoint targetEndPoint);
