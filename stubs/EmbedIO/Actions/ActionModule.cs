// Stand-in for the EmbedIO web server library: a module that answers every request under its base route with one
// method (or any) by calling a handler.
using System.Threading.Tasks;

namespace EmbedIO.Actions
{
    public class ActionModule : WebModuleBase
    {
        readonly HttpVerbs _verb;
        readonly RequestHandlerCallback _handler;

        public ActionModule(string baseRoute, HttpVerbs verb, RequestHandlerCallback handler)
            : base(baseRoute)
        {
            _verb = verb;
            _handler = handler;
        }

        internal override async Task<bool> HandleAsync(ListenerHttpContext context)
        {
            if (Relative(context.Path) == null) return false;
            if (_verb != HttpVerbs.Any && _verb != context.HttpVerb) return false;

            await _handler(context).ConfigureAwait(false);
            return true;
        }
    }
}
