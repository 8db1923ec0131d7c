// Stand-in for UnityEngine.Networking (UnityWebRequest, its async operation, DownloadHandler,
// DownloadHandlerScript, DownloadHandlerBuffer) and UnityEngine.WWW: GET of file:// and http(s)
// URLs, fetched on a background task and handed to the download handler on the main thread when
// the operation is polled, no earlier than the frame after it was sent.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] chunkBuffer;

        public byte[] data => GetData();

        public string text
        {
            get
            {
                byte[] bytes = GetData();
                return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
            }
        }

        protected virtual byte[] GetData() => null;

        protected virtual bool ReceiveData(byte[] data, int dataLength) => true;

        protected virtual void ReceiveContentLength(int contentLength) { }

        protected virtual void CompleteContent() { }

        public virtual void Dispose() { }

        // Feeds a finished body to the callbacks; false when ReceiveData asked to abort.
        internal bool Deliver(byte[] body, long? contentLength)
        {
            if (contentLength.HasValue)
                ReceiveContentLength((int)contentLength.Value);
            // The whole body is fetched before any of it is handed over, so every ReceiveData call
            // comes in a single poll after the download has ended, unlike Unity, which calls it as
            // data arrives.
            for (int offset = 0; offset < body.Length;)
            {
                int n = Math.Min(body.Length - offset, chunkBuffer != null ? chunkBuffer.Length : 65536);
                byte[] chunk = chunkBuffer ?? new byte[n];
                Array.Copy(body, offset, chunk, 0, n);
                if (!ReceiveData(chunk, n))
                    return false;
                offset += n;
            }
            CompleteContent();
            return true;
        }
    }

    public class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            chunkBuffer = preallocatedBuffer;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        private MemoryStream received = new MemoryStream();

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            received.Write(data, 0, dataLength);
            return true;
        }

        protected override byte[] GetData() => received?.ToArray();

        public override void Dispose()
        {
            received = null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        /// <summary>
        /// Reading isDone is what drives the request: the first read on a frame after sending
        /// blocks in Poll for up to 10 seconds, whereas Unity's isDone only reports the state and
        /// never blocks.
        /// </summary>
        public override bool isDone => webRequest.Poll();

        /// <summary>
        /// Only 0 or 1 here; in Unity, progress can also take values in between while the request
        /// runs.
        /// </summary>
        public override float progress => isDone ? 1f : 0f;
    }

    public class UnityWebRequest : IDisposable
    {
        internal sealed class Response
        {
            public long code;
            public byte[] body;
            public long? length;
            public string error;
            public bool networkError;
        }

        private static readonly HttpClient client = new HttpClient();

        private readonly string url;
        private Task<Response> fetch;
        private int sentFrame;
        private bool done;
        private bool disposed;

        public DownloadHandler downloadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public long responseCode { get; private set; }
        public string error { get; private set; }

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            sentFrame = Time.frameCount;
            fetch = Task.Run(() => Fetch(url));
            return new UnityWebRequestAsyncOperation(this);
        }

        // Main thread: once a later frame has come, waits for the fetch to end (up to 10 s, as a real
        // frame's time would let a local read or a nearby server answer), sets the result and feeds the body to the handler.
        internal bool Poll()
        {
            if (done)
                return true;
            if (fetch == null || disposed || Time.frameCount == sentFrame || !fetch.Wait(TimeSpan.FromSeconds(10)))
                return false;
            done = true;
            Response r = fetch.Result;
            responseCode = r.code;
            error = r.error;
            isNetworkError = r.networkError;
            if (r.body != null && downloadHandler != null)
            {
                try
                {
                    if (!downloadHandler.Deliver(r.body, r.length))
                    {
                        isNetworkError = true;
                        error = "Request aborted";
                    }
                }
                catch (Exception e)
                {
                    Engine.Fail(e);
                }
            }
            return true;
        }

        internal static async Task<Response> Fetch(string url)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    // "file:///abs/x" and "file:////abs/x" both name /abs/x.
                    string path = "/" + Uri.UnescapeDataString(url.Substring(7)).TrimStart('/');
                    byte[] bytes = await File.ReadAllBytesAsync(path);
                    return new Response { body = bytes, length = bytes.Length };
                }
                using (HttpResponseMessage response = await client.GetAsync(url))
                {
                    var r = new Response
                    {
                        code = (int)response.StatusCode,
                        body = await response.Content.ReadAsByteArrayAsync(),
                        length = response.Content.Headers.ContentLength,
                    };
                    if (r.code >= 400)
                        r.error = "HTTP/" + response.Version + " " + r.code + " " + response.ReasonPhrase;
                    return r;
                }
            }
            catch (Exception e)
            {
                return new Response { networkError = true, error = e.Message };
            }
        }

        public void Dispose()
        {
            disposed = true;
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
                downloadHandler.Dispose();
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;
        private readonly UnityWebRequestAsyncOperation operation;

        public WWW(string url)
        {
            request = new UnityWebRequest(url);
            request.downloadHandler = new DownloadHandlerBuffer();
            operation = request.SendWebRequest();
        }

        public bool isDone => operation.isDone;

        public override bool keepWaiting => !isDone;

        public string error => isDone ? request.error : null;

        public string text => isDone ? request.downloadHandler.text : "";

        public byte[] bytes => isDone ? request.downloadHandler.data : new byte[0];

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
