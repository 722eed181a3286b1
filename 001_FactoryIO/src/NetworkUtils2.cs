using System.Net;

/// <summary>
/// Web helpers for the feed reader and the updater.
/// </summary>
public static class NetworkUtils2
{
    /// <summary>
    /// The system's proxy settings, which decide for each address whether a proxy is used.
    /// </summary>
    public static IWebProxy GetWebProxyForUrl(string url)
    {
        return WebRequest.GetSystemWebProxy();
    }
}
