// Stand-in for the EmbedIO web server library: marks a Web API controller method as the answer to one method and
// route under the module's base route; "{name}" segments are passed to the method's parameter of that name.
using System;

namespace EmbedIO.Routing
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class RouteAttribute : Attribute
    {
        public RouteAttribute(HttpVerbs verb, string route)
        {
            Verb = verb;
            Route = route;
        }

        public HttpVerbs Verb { get; }

        public string Route { get; }
    }
}
