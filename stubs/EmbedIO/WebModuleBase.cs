// Stand-in for the EmbedIO web server library: a module of the server's chain, answering the requests under its
// base route ("/" = all); the server hands a request to each module in turn until one handles it.
using System;
using System.Threading.Tasks;

namespace EmbedIO
{
    public abstract class WebModuleBase
    {
        protected WebModuleBase(string baseRoute)
        {
            BaseRoute = string.IsNullOrEmpty(baseRoute) || baseRoute == "/" ? "/" : "/" + baseRoute.Trim('/');
        }

        public string BaseRoute { get; }

        /// <summary>The part of <paramref name="path"/> under BaseRoute ("/" at least), or null when it is not under it.</summary>
        internal string Relative(string path)
        {
            if (BaseRoute == "/") return path;
            if (path.Equals(BaseRoute, StringComparison.Ordinal)) return "/";
            if (path.StartsWith(BaseRoute + "/", StringComparison.Ordinal)) return path.Substring(BaseRoute.Length);
            return null;
        }

        /// <summary>True when the module answered the request.</summary>
        internal abstract Task<bool> HandleAsync(ListenerHttpContext context);
    }
}
