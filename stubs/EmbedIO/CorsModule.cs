// Stand-in for the EmbedIO web server library: the CORS module WebServer.WithCors adds, allowing every origin, header
// and method; it answers preflight requests itself and marks every other response as allowed.
using System.Threading.Tasks;

namespace EmbedIO
{
    internal sealed class CorsModule : WebModuleBase
    {
        internal CorsModule()
            : base("/")
        {
        }

        internal override Task<bool> HandleAsync(ListenerHttpContext context)
        {
            var request = context.Request;
            if (request.Headers["Origin"] == null) return Task.FromResult(false);

            var headers = context.ListenerResponse.Headers;
            headers["Access-Control-Allow-Origin"] = "*";

            string method = request.Headers["Access-Control-Request-Method"];
            if (context.HttpVerb != HttpVerbs.Options || method == null) return Task.FromResult(false);

            headers["Access-Control-Allow-Methods"] = method;
            string requested = request.Headers["Access-Control-Request-Headers"];
            if (requested != null) headers["Access-Control-Allow-Headers"] = requested;
            context.StatusCode = 200;
            return Task.FromResult(true);
        }
    }
}
