// Stand-in for the EmbedIO web server library: base of the Web API controllers; one is made for each request.
namespace EmbedIO.WebApi
{
    public abstract class WebApiController
    {
        public IHttpContext HttpContext { get; internal set; }
    }
}
