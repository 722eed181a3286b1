// Stand-in for the EmbedIO web server library: an exception a handler throws to answer with an HTTP error status;
// the server sends the status and the message as plain text.
using System;

namespace EmbedIO
{
    public class HttpException : Exception
    {
        public HttpException(int statusCode, string message = null)
            : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }

        public static HttpException BadRequest(string message = null) => new HttpException(400, message);
    }
}
