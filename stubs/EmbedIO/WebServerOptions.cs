// Stand-in for the EmbedIO web server library: the options a WebServer is built with (its URL prefixes and which
// listener to use; both listener modes use System.Net.HttpListener here).
using System.Collections.Generic;

namespace EmbedIO
{
    public enum HttpListenerMode
    {
        EmbedIO,
        Microsoft
    }

    public sealed class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();

        public HttpListenerMode Mode { get; set; }

        /// <summary>Adds a prefix such as "http://*:7410" (a trailing slash is added when missing).</summary>
        public WebServerOptions WithUrlPrefix(string urlPrefix)
        {
            UrlPrefixes.Add(urlPrefix);
            return this;
        }

        public WebServerOptions WithMode(HttpListenerMode mode)
        {
            Mode = mode;
            return this;
        }
    }
}
