/*
 * Hosts an EmbedIO HTTP server that exposes tag, scene and part controllers under /api. It runs
 * only while this component is enabled and the license has the open driver unlocked. OnEnable and
 * OnDisable start and stop it, and the LicenseChanged handler set up in Awake starts or stops it
 * when the license changes at runtime. CreateWebServer gathers the shared objects from the
 * "Scripting" and "Drivers" game objects and routes Swan's log output to the Unity console.
 */
using System;
using Cysharp.Threading.Tasks;
using EmbedIO;
using EmbedIO.Actions;
using EmbedIO.WebApi;
using Swan.Logging;
using UnityEngine;
using Logger = Swan.Logging.Logger;


namespace FactoryIO.Scripting.Web
{
    public class FioWebServer: MonoBehaviour
    {
        /// <summary>
        /// The "*" host binds every interface on port 7410. The same string serves as the listener
        /// prefix and as the address opened when openBrowser is set.
        /// </summary>
        public string url = "http://*:7410";
        public bool openBrowser = false;
        private WebServer _server;
        private License _license;

        private void Awake()
        {
            var scripting = GameObject.FindGameObjectWithTag("Scripting");
            _license = scripting.GetComponent<License>();
            // When the license unlocks, a server is started only if the component is enabled and
            // none is running, which prevents a second server. When it locks, any running server
            // is shut down.
            _license.LicenseChanged += (sender, e) =>
            {
                if (_license.OpenDriverUnlocked)
                {
                    if (enabled && _server == null)
                    {
                        StartServer();
                    }
                }
                else
                {
                    ShutdownServer();
                }
            };
        }

        void OnEnable()
        {
            StartServer();
        }

        private void OnDisable()
        {
            ShutdownServer();
        }

        void StartServer()
        {
            // StartServer is also reached from OnEnable, so a locked license stops it there as
            // well.
            if (!_license.OpenDriverUnlocked) {
                return;
            }
            _server = CreateWebServer(url);
            // RunAsync is not awaited. The server keeps serving in the background until
            // ShutdownServer disposes it.
            _server.RunAsync();
            if (openBrowser)
            {
                Application.OpenURL(url);
            }
        }

        void ShutdownServer()
        {
            // Does nothing when no server exists. Clearing the field lets the license handler
            // start a fresh one later.
            _server?.Dispose();
            _server = null;
        }

        /// <summary>
        /// Forwards Swan log messages to the Unity console. None, Trace, Debug and Info go to
        /// Debug.Log, Warning goes to LogWarning, and Error and Fatal go to LogError. Format wraps
        /// the message, so "[WebServer] {0}" with "Started" prints "[WebServer] Started".
        /// </summary>
        private class UnityLogger : Swan.Logging.ILogger
        {
            public UnityLogger(LogLevel minimumLevel, string format = "{0}")
            {
                LogLevel = minimumLevel;
                Format = format;
            }

            public void Log(LogMessageReceivedEventArgs logEvent)
            {
                var s = string.Format(Format, logEvent.Message);
                switch (logEvent.MessageType)
                {
                    case LogLevel.None:
                    case LogLevel.Trace:
                    case LogLevel.Debug:
                    case LogLevel.Info:
                        UnityEngine.Debug.Log(s);
                        break;
                    case LogLevel.Warning:
                        UnityEngine.Debug.LogWarning(s);
                        break;
                    case LogLevel.Error:
                    case LogLevel.Fatal:
                        UnityEngine.Debug.LogError(s);
                        break;
                }
            }

            public void Dispose()
            {
            }

            public LogLevel LogLevel { get; set; }

            public string Format { get; set; }
        }

        WebServer CreateWebServer(string url)
        {
            var scripting = GameObject.FindWithTag("Scripting");
            var app = scripting.GetComponent<App>();
            var editContext = scripting.GetComponent<EditContext>();

            SceneProxy scene = new SceneProxy(scripting.GetComponent<Scene>());

            DriverManager drivers = GameObject.Find("Drivers").GetComponent<DriverManager>();

            // Clears the registered Swan loggers so server output goes only through the Unity
            // logger registered next.
            Logger.NoLogging();
            Logger.RegisterLogger(new UnityLogger(LogLevel.Info, "[WebServer] {0}"));

            // Each controller factory runs per request and hands every instance the same drivers,
            // scene proxy and edit context. Controller routes are relative to /api, so
            // "/parts/place" answers at /api/parts/place. The ActionModule at "/" takes any verb
            // and path that /api does not handle and replies with the JSON {"error":"Error"}.
            var server = new WebServer(o => o.WithUrlPrefix(url).WithMode(HttpListenerMode.EmbedIO)).WithCors().WithWebApi(
                "/api",
                m =>
                {
                    m.WithController(() => new TagApiController(drivers));
                    m.WithController(() => new SceneApiController(scene));
                    m.WithController(() => new PartApiController(editContext));
                }
            ).WithModule(new ActionModule(
                "/",
                HttpVerbs.Any,
                ctx => ctx.SendDataAsync(new { error = "Error" })
            ));

            return server;
        }

        /// <summary>
        /// Writes a fixed HTML page with links to the API and buttons that send XHR requests to the
        /// part and scene endpoints.
        /// </summary>
        private async UniTask WelcomePage(IHttpContext context)
        {
            context.Response.ContentType = "text/html";
            using (var tw = context.OpenResponseText())
                await tw.WriteAsync(
                    "<html lang=\"en\">" +
                    "  <head>" +
                    "    <title>Factory I/O API Welcome Page</title>" +
                    "    <style type=\"text/css\">body{margin:40px auto;max-width:650px;line-height:1.6;font-size:18px;color:#333;padding:0 10px}h1,h2,h3{line-height:1.2}</style>" +
                    "    <script>function req(method, url) { var xhr = new XMLHttpRequest(); xhr.open(method, url, true); xhr.send() }</script>" +
                    "  </head>" +
                    "  <body>" +
                    "    <h1>Welcome to Factory I/O</h1>" +
                    "    <ul>" +
                    "      <li><a href=\"docs\">docs</a></li>" +
                    "      <li><a href=\"api\">api</a>" +
                    "        <ul>" +
                    "          <li><a href=\"api/tags\">tags</a>" +
                    "          <li><a href=\"api/tags?name=*reset*&memoryType=input\">tags with filter</a>" +
                    "          <li>Parts: <button onclick=\"req('post', 'api/parts/place2?prefab=BoxL&position=34,1,17')\">Add Box</button></li>" +
                    "          <li>Scene: <button onclick=\"req('put', 'api/run')\">Run</button>" +
                    "                     <button onclick=\"req('put', 'api/edit')\">Edit</button>" +
                    "                     <button onclick=\"req('put', 'api/pause')\">Pause</button>" +
                    "                     <button onclick=\"req('put', 'api/reset')\">Reset</button>" +
                    "                     <button onclick=\"req('put', 'api/applytimescale')\">TimeScale</button></li>" +
                    "        </ul>" +
                    "      </li>" +
                    "    </ul>" +
                    "  </body>" +
                    "</html>");
        }
    }
}
