// Stand-in for the EmbedIO web server library: one request and its response, over System.Net.HttpListener.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Swan.Formatters;

namespace EmbedIO
{
    public delegate Task RequestHandlerCallback(IHttpContext context);

    public interface IHttpContext
    {
        IHttpRequest Request { get; }

        IHttpResponse Response { get; }
    }

    public interface IHttpRequest
    {
        HttpVerbs HttpVerb { get; }

        Uri Url { get; }

        NameValueCollection QueryString { get; }

        NameValueCollection Headers { get; }

        Stream InputStream { get; }

        Encoding ContentEncoding { get; }
    }

    public interface IHttpResponse
    {
        int StatusCode { get; set; }

        string ContentType { get; set; }

        NameValueCollection Headers { get; }

        Stream OutputStream { get; }
    }

    public static class HttpContextExtensions
    {
        static readonly Encoding Utf8 = new UTF8Encoding(false);

        /// <summary>Sends <paramref name="data"/> as JSON (application/json).</summary>
        public static async Task SendDataAsync(this IHttpContext context, object data)
        {
            byte[] body = Utf8.GetBytes(Json.Serialize(data));
            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
        }

        /// <summary>A UTF-8 writer over the response body; disposing it ends the body.</summary>
        public static TextWriter OpenResponseText(this IHttpContext context)
        {
            return new StreamWriter(context.Response.OutputStream, Utf8);
        }

        /// <summary>A reader over the request body in the request's encoding (UTF-8 when it names none).</summary>
        public static TextReader OpenRequestText(this IHttpContext context)
        {
            return new StreamReader(context.Request.InputStream, context.Request.ContentEncoding ?? Utf8);
        }
    }

    internal sealed class ListenerHttpContext : IHttpContext, IHttpRequest, IHttpResponse
    {
        readonly HttpListenerContext _context;

        internal ListenerHttpContext(HttpListenerContext context)
        {
            _context = context;
            HttpVerb = Enum.TryParse(context.Request.HttpMethod, true, out HttpVerbs verb) ? verb : HttpVerbs.Any;
            Path = context.Request.Url.AbsolutePath;
        }

        /// <summary>The request's path, still escaped.</summary>
        internal string Path { get; }

        internal HttpListenerResponse ListenerResponse => _context.Response;

        public IHttpRequest Request => this;

        public IHttpResponse Response => this;

        public HttpVerbs HttpVerb { get; }

        public Uri Url => _context.Request.Url;

        public NameValueCollection QueryString => _context.Request.QueryString;

        NameValueCollection IHttpRequest.Headers => _context.Request.Headers;

        public Stream InputStream => _context.Request.InputStream;

        public Encoding ContentEncoding => _context.Request.ContentEncoding;

        public int StatusCode
        {
            get => _context.Response.StatusCode;
            set => _context.Response.StatusCode = value;
        }

        public string ContentType
        {
            get => _context.Response.ContentType;
            set => _context.Response.ContentType = value;
        }

        NameValueCollection IHttpResponse.Headers => _context.Response.Headers;

        public Stream OutputStream => _context.Response.OutputStream;
    }
}
