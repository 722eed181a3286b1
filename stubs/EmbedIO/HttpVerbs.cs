// Stand-in for the EmbedIO web server library: the HTTP methods routes and modules answer to (Any = all of them).
namespace EmbedIO
{
    public enum HttpVerbs
    {
        Any,
        Delete,
        Get,
        Head,
        Options,
        Patch,
        Post,
        Put
    }
}
