// Stand-in for the EmbedIO web server library: an HTTP server over System.Net.HttpListener that passes each request
// along its chain of modules (CORS, Web API controllers, actions) until one answers; unanswered requests get 404,
// an HttpException its status, any other exception 500. Requests are served on pool threads.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using EmbedIO.WebApi;
using Swan.Logging;

namespace EmbedIO
{
    public enum WebServerState
    {
        Created,
        Loading,
        Listening,
        Stopped
    }

    public class WebServer : IDisposable
    {
        readonly List<WebModuleBase> _modules = new List<WebModuleBase>();
        HttpListener _listener;
        volatile bool _disposed;

        public WebServer(Action<WebServerOptions> configure)
        {
            Options = new WebServerOptions();
            configure?.Invoke(Options);
        }

        public WebServerOptions Options { get; }

        public WebServerState State { get; private set; }

        public WebServer WithCors()
        {
            return WithModule(new CorsModule());
        }

        public WebServer WithWebApi(string baseRoute, Action<WebApiModule> configure)
        {
            var module = new WebApiModule(baseRoute);
            configure?.Invoke(module);
            return WithModule(module);
        }

        public WebServer WithModule(WebModuleBase module)
        {
            if (State != WebServerState.Created) throw new InvalidOperationException("Modules are added before the server runs.");
            _modules.Add(module ?? throw new ArgumentNullException(nameof(module)));
            return this;
        }

        /// <summary>
        /// Starts listening (before the first await, so the server listens once this returns) and serves requests
        /// until disposed or cancelled. A prefix that cannot be bound faults the returned task.
        /// </summary>
        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            if (State != WebServerState.Created || _disposed) throw new InvalidOperationException("The server has already run.");
            if (Options.UrlPrefixes.Count == 0) throw new InvalidOperationException("No URL prefix was given.");

            State = WebServerState.Loading;
            var listener = new HttpListener();
            foreach (string prefix in Options.UrlPrefixes)
                listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");

            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                State = WebServerState.Stopped;
                listener.Close();
                Logger.Write(LogLevel.Error, "Cannot listen on " + string.Join(", ", Options.UrlPrefixes) + ": " + e.Message);
                throw;
            }

            _listener = listener;
            State = WebServerState.Listening;
            Logger.Write(LogLevel.Info, "Listening on " + string.Join(", ", Options.UrlPrefixes));

            using (cancellationToken.Register(Dispose))
            {
                while (!_disposed)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception) when (_disposed)
                    {
                        break;
                    }
                    catch (HttpListenerException e)
                    {
                        Logger.Write(LogLevel.Warning, "Request not received: " + e.Message);
                        continue;
                    }

                    _ = Task.Run(() => HandleAsync(context));
                }
            }

            State = WebServerState.Stopped;
        }

        async Task HandleAsync(HttpListenerContext listenerContext)
        {
            var context = new ListenerHttpContext(listenerContext);
            try
            {
                bool handled = false;
                foreach (WebModuleBase module in _modules)
                {
                    if (await module.HandleAsync(context).ConfigureAwait(false))
                    {
                        handled = true;
                        break;
                    }
                }
                if (!handled) SendError(context, 404, "Not found.");
            }
            catch (HttpException e)
            {
                SendError(context, e.StatusCode, e.Message);
            }
            catch (Exception e)
            {
                Logger.Write(LogLevel.Error, listenerContext.Request.HttpMethod + " " + listenerContext.Request.Url + ": " + e);
                SendError(context, 500, "Internal server error.");
            }
            finally
            {
                try
                {
                    listenerContext.Response.Close();
                }
                catch (Exception)
                {
                    // The client went away.
                }
            }
        }

        static void SendError(ListenerHttpContext context, int statusCode, string message)
        {
            try
            {
                HttpListenerResponse response = context.ListenerResponse;
                response.StatusCode = statusCode;
                response.ContentType = "text/plain; charset=utf-8";
                byte[] body = System.Text.Encoding.UTF8.GetBytes(message ?? string.Empty);
                response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception)
            {
                // The response had already begun or the client went away.
            }
        }

        /// <summary>Stops listening; requests being served finish on their own.</summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            try
            {
                _listener?.Close();
            }
            catch (ObjectDisposedException)
            {
            }
            if (State != WebServerState.Listening) State = WebServerState.Stopped;
        }
    }
}
