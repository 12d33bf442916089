// Stand-in for the Unity engine's web requests (UnityEngine.Networking.UnityWebRequest, DownloadHandlerBuffer,
// UploadHandlerRaw, and WWW's URL escaping): a request really goes out through .NET's HttpClient, in the
// background, so the player loop keeps running. When it has finished, the start of the next frame makes
// its answer visible and marks its operation done, and a coroutine waiting on the operation resumes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public abstract class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? null : System.Text.Encoding.UTF8.GetString(data); } }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler
    {
        public byte[] data { get; protected set; }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        sealed class Answer
        {
            public long code;
            public string error;
            public byte[] body;
            public Dictionary<string, string> headers;
        }

        // The machine's own servers only: no proxy stands between.
        static readonly HttpClient s_client = new HttpClient(new HttpClientHandler { UseProxy = false });
        static readonly List<UnityWebRequest> s_pending = new List<UnityWebRequest>();
        static bool s_hooked;

        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>();
        Dictionary<string, string> m_responseHeaders;
        Task<Answer> m_task;
        CancellationTokenSource m_cancel;
        UnityWebRequestAsyncOperation m_operation;

        public UnityWebRequest(string url) { this.url = url; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        /// <summary>The request could not be carried out (no connection, bad address…); an HTTP error status is not one.</summary>
        public bool isError { get { return error != null; } }

        public void SetRequestHeader(string name, string value) { m_requestHeaders[name] = value; }
        public Dictionary<string, string> GetResponseHeaders() { return m_responseHeaders; }

        /// <summary>Starts the request; the operation is done once the answer has come and a frame has begun.</summary>
        public UnityWebRequestAsyncOperation Send()
        {
            if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            m_operation = new UnityWebRequestAsyncOperation();
            m_cancel = new CancellationTokenSource();
            m_task = Run(m_cancel.Token);
            if (!s_hooked) { s_hooked = true; PlayerLoop.BeforeFrame += Deliver; }
            s_pending.Add(this);
            return m_operation;
        }

        async Task<Answer> Run(CancellationToken cancel)
        {
            try
            {
                var message = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), url);
                if (uploadHandler != null && uploadHandler.data != null) message.Content = new ByteArrayContent(uploadHandler.data);
                foreach (var header in m_requestHeaders)
                {
                    if (message.Headers.TryAddWithoutValidation(header.Key, header.Value) || message.Content == null) continue;
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using (HttpResponseMessage response = await s_client.SendAsync(message, cancel).ConfigureAwait(false))
                {
                    var answer = new Answer { code = (long)response.StatusCode, headers = new Dictionary<string, string>() };
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                        answer.headers[header.Key] = string.Join(", ", header.Value);
                    answer.body = await response.Content.ReadAsByteArrayAsync(cancel).ConfigureAwait(false);
                    return answer;
                }
            }
            catch (Exception e)
            {
                return new Answer { error = e is TaskCanceledException ? "Request timeout" : e.Message };
            }
        }

        /// <summary>At the start of a frame, shows the answers that have come and finishes their operations.</summary>
        static void Deliver()
        {
            foreach (UnityWebRequest request in s_pending.Where(r => r.m_task.IsCompleted).ToArray())
            {
                s_pending.Remove(request);
                Answer answer = request.m_task.Result;
                request.responseCode = answer.code;
                request.error = answer.error;
                request.m_responseHeaders = answer.headers;
                if (request.downloadHandler != null) request.downloadHandler.data = answer.body;
                request.m_operation.Complete();
            }
        }

        /// <summary>Ends the request; one still under way is aborted and its operation finishes.</summary>
        public void Dispose()
        {
            if (!s_pending.Remove(this)) return;
            m_cancel.Cancel();
            error = "Request aborted";
            m_operation.Complete();
        }
    }
}

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>Escapes a string for a URL or a form: spaces become '+', other reserved characters %XX of their UTF-8 bytes.</summary>
        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }
    }
}
