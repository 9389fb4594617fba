// Stand-in for UnityEngine.Networking.UnityWebRequest, DownloadHandler(Texture) and UnityWebRequestTexture (real HTTP on a background task).
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        /// <summary>
        /// The client keeps HttpClient's default 100-second timeout, so a slow request ends as
        /// "Request timeout", whereas Unity's timeout defaults to 0, which never times out.
        /// </summary>
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        byte[] body;
        string contentType;
        volatile bool done;
        UnityWebRequestAsyncOperation operation;

        readonly string url, method;
        public DownloadHandler downloadHandler { get; internal set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        internal bool isDone => done;

        internal UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };

        public static UnityWebRequest Post(string uri, WWWForm formData) => new UnityWebRequest(uri, "POST")
        {
            downloadHandler = new DownloadHandler(),
            body = formData?.Encode() ?? Array.Empty<byte>(),
            contentType = "application/x-www-form-urlencoded"
        };

        // Starts the request; the returned operation can be yielded in a coroutine and is done when the response arrived.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its original state cannot be changed");
            operation = new UnityWebRequestAsyncOperation(this);
            Task.Run(Run);
            return operation;
        }

        async Task Run()
        {
            Result r = Result.Success;
            string err = null;
            try
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                { r = Result.ConnectionError; err = "Malformed URL"; return; }
                // Hosts listed in EngineHost.Hosts are sent to the mapped base address, keeping
                // the path and query, whereas Unity contacts the named host.
                if (EngineHost.Hosts.TryGetValue(uri.Host, out var local)) uri = new Uri(new Uri(local), uri.PathAndQuery);
                using var msg = new HttpRequestMessage(new HttpMethod(method), uri);
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
                }
                using var resp = await client.SendAsync(msg, cts.Token);
                var bytes = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                responseCode = (long)resp.StatusCode;
                bool decoded = downloadHandler == null || downloadHandler.Receive(bytes, resp.Content.Headers.ContentType?.CharSet);
                if (responseCode >= 400) { r = Result.ProtocolError; err = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}"; }
                else if (!decoded) { r = Result.DataProcessingError; err = "Data Processing Error, see Download Handler error"; }
            }
            catch (OperationCanceledException) { r = Result.ConnectionError; err = cts.IsCancellationRequested ? "Request aborted" : "Request timeout"; }
            catch (HttpRequestException e)
            {
                r = Result.ConnectionError;
                err = (e.InnerException as SocketException)?.SocketErrorCode == SocketError.HostNotFound ? "Cannot resolve destination host" : "Cannot connect to destination host";
            }
            catch (Exception e) { r = Result.ConnectionError; err = e.Message; }
            finally { result = r; error = err; done = true; }
        }

        public void Dispose() { if (!done) cts.Cancel(); }
    }

    // Yielded by a coroutine: waits until the response arrived.
    public partial class UnityWebRequestAsyncOperation : CustomYieldInstruction
    {
        readonly UnityWebRequest request;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { this.request = request; }
        /// <summary>
        /// Unlike Unity's AsyncOperation, this has no completed event or progress, so the only way
        /// to wait for the response is to yield it.
        /// </summary>
        public override bool keepWaiting => !request.isDone;
    }

    public partial class DownloadHandler
    {
        protected byte[] bytes;
        string charset;

        // Called on the background task with the response body; false when it cannot be decoded.
        internal virtual bool Receive(byte[] data, string charSet) { bytes = data; charset = charSet; return true; }

        public string text
        {
            get
            {
                if (bytes == null) return "";
                Encoding enc = Encoding.UTF8;
                try { if (!string.IsNullOrEmpty(charset)) enc = Encoding.GetEncoding(charset.Trim('"')); } catch (ArgumentException) { }
                return enc.GetString(bytes);
            }
        }
    }

    public partial class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D texture;

        // Only PNG and JPEG data make a texture.
        internal override bool Receive(byte[] d, string charSet)
        {
            base.Receive(d, charSet);
            return d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G' || d.Length >= 3 && d[0] == 0xFF && d[1] == 0xD8 && d[2] == 0xFF;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            var h = (DownloadHandlerTexture)www.downloadHandler;
            if (h.texture == null && h.bytes != null) { h.texture = new Texture2D(2, 2); h.texture.LoadImage(h.bytes); }
            return h.texture;
        }
    }

    public static partial class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
