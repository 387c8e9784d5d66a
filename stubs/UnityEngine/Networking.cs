// Stand-in for Unity's web requests: UnityEngine.Networking.UnityWebRequest (GET, Send/SendWebRequest, download
// handlers), UnityEngine.WWW and WWWForm, done with HttpClient off the main thread; the operation is done when the
// answer has arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class Http
    {
        /// <summary>
        /// Every request here is abandoned after 60 seconds and reported as "Request timeout",
        /// whereas Unity's UnityWebRequest sets no timeout by default.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        internal static void Send(HttpRequestMessage request, Action<int, string, byte[], string> answer)
        {
            Task.Run(async () =>
            {
                try
                {
                    using var response = await Client.SendAsync(request);
                    answer((int)response.StatusCode, response.ReasonPhrase, await response.Content.ReadAsByteArrayAsync(), null);
                }
                catch (Exception e)
                {
                    answer(0, null, null, e is TaskCanceledException ? "Request timeout" : e.GetBaseException().Message);
                }
            });
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;

        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public override bool keepWaiting => !done;

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(bytes);
                return texture;
            }
        }

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (var header in headers)
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            // The answer is stored on a thread-pool thread, not on the main thread as Unity does
            // it.
            Http.Send(request, (status, reason, body, failure) =>
            {
                bytes = body ?? new byte[0];
                error = failure ?? (status >= 400 ? status + " " + reason : null);
                done = true;
            });
        }

        public void Dispose() { }
    }

    public class WWWForm { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        UnityWebRequestAsyncOperation operation;

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public string error { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public bool isDone => operation != null && operation.isDone;
        /// <summary>
        /// This is only 0 before the answer and 1 after it, unlike Unity, which reports progress as
        /// bytes arrive.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public bool isError => result == Result.ConnectionError;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the first operation, whereas Unity throws because the request
            // has already been sent.
            if (operation != null) return operation;
            operation = new UnityWebRequestAsyncOperation();
            Http.Send(new HttpRequestMessage(new HttpMethod(method), StandInNetwork.Resolve(url)), (status, reason, body, failure) =>
            {
                if (failure != null)
                {
                    error = failure;
                    result = Result.ConnectionError;
                }
                else
                {
                    try { downloadHandler?.Receive(body); }
                    catch (Exception e)
                    {
                        error = e.Message;
                        result = Result.DataProcessingError;
                    }
                    if (result == Result.InProgress)
                    {
                        result = status < 400 ? Result.Success : Result.ProtocolError;
                        if (status >= 400) error = "HTTP/1.1 " + status + " " + reason;
                    }
                }
                operation.isDone = true;
            });
            return operation;
        }

        public AsyncOperation Send() => SendWebRequest();

        /// <summary>
        /// This does nothing, whereas Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public virtual byte[] data { get; internal set; } = new byte[0];
        public virtual string text => Encoding.UTF8.GetString(data ?? new byte[0]);
        internal virtual void Receive(byte[] bytes) => data = bytes;
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }

        internal override void Receive(byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
            data = bytes;
        }
    }
}
