// Stand-in for the EmbedIO web server library: a parameter attribute that gives a controller method's argument from
// the request (the Web API module awaits it before calling the method).
using System;
using System.Threading.Tasks;

namespace EmbedIO.WebApi
{
    public interface IRequestDataAttribute<in TController>
        where TController : WebApiController
    {
        Task<object> GetRequestDataAsync(TController controller, Type type, string parameterName);
    }
}
