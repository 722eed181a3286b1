// Stand-in for the game engine's UnityWebRequest, for what the project's files call: a GET of a file: URI or of
// an http(s) URI (through HttpClient), yielded from a coroutine; the texture download handler reads the body as an
// image (see ImageConversion). Errors are reported in error, as the engine does.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] Data;

        /// <summary>Called on the main thread when the body arrived; answers an error text or null.</summary>
        internal virtual string Received(byte[] body)
        {
            Data = body;
            return null;
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture { get; private set; }

        internal override string Received(byte[] body)
        {
            Data = body;
            var t = new Texture2D(2, 2);
            if (!t.LoadImage(body)) return "Failed to decode image";
            texture = t;
            return null;
        }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest Request;

        internal override void Poll() => Request.Poll(this);
    }

    public class UnityWebRequest
    {
        static readonly HttpClient Client = new HttpClient();
        Task<byte[]> _task;
        bool _finished;

        readonly Uri _uri;

        internal UnityWebRequest(Uri uri) { _uri = uri; }

        public DownloadHandler downloadHandler { get; set; }
        public string error { get; private set; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            Uri target = _uri;
            _task = target.IsFile
                ? Task.Run(() => File.ReadAllBytes(target.LocalPath))
                : Task.Run(async () =>
                {
                    using HttpResponseMessage response = await Client.GetAsync(target);
                    if (!response.IsSuccessStatusCode) throw new HttpRequestException("HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
                    return await response.Content.ReadAsByteArrayAsync();
                });
            return new UnityWebRequestAsyncOperation { Request = this };
        }

        internal void Poll(UnityWebRequestAsyncOperation operation)
        {
            if (_finished || _task == null || !_task.IsCompleted) return;
            _finished = true;
            if (_task.IsFaulted)
            {
                Exception e = _task.Exception.GetBaseException();
                error = e is FileNotFoundException || e is DirectoryNotFoundException ? "Cannot connect to destination host" : e.Message;
            }
            else error = downloadHandler?.Received(_task.Result);
            operation.Complete();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(Uri uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerTexture() };
    }
}
