// Stand-in for UnityEngine.Networking (UnityWebRequest, handlers, UnityWebRequestMultimedia) and UnityEngine.WWW:
// requests go over HttpClient, file:// URLs are read from disk. No real service is called: a host is reached only
// through a local replacement named in UnityWebRequest.HostOverrides (or the UNITY_WEB_HOST_OVERRIDES variable,
// "host=baseUrl;host2=baseUrl2"), or when it is loopback; any other host fails with ConnectionError.
// Results are handed over in the frame loop, on a later frame than the send.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest resolves the url to a file path or an http address and starts a task. File
    /// reads and writes finish at once; http requests run on the thread pool through one shared
    /// HttpClient, with a cancellation token that carries the timeout. The request joins a static
    /// pending list, and Pump is hooked to Engine.FrameStarted once. Pump completes each request
    /// whose task has finished on a frame after the one it was sent on. Complete sets the code,
    /// result and error, hands the body to the download handler, whose Received may set an error
    /// that becomes a DataProcessingError, and then finishes the async operation. Engine.Resetting
    /// empties the list and clears the hook flag. WWW sends its request when it is constructed and
    /// keeps yielding until that request is done.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbDELETE = "DELETE", kHttpVerbHEAD = "HEAD";

        /// <summary>Stand-in's own: host → base URL (http://127.0.0.1:port or file:///folder) of its local replacement.</summary>
        public static readonly Dictionary<string, string> HostOverrides = LoadOverrides();

        static readonly HttpClient s_Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true });
        static readonly List<UnityWebRequest> s_Pending = new List<UnityWebRequest>();
        static bool s_Hooked;

        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UnityWebRequestAsyncOperation m_Op;
        Task<(long code, byte[] body, string error)> m_Task;
        CancellationTokenSource m_Cancel;
        int m_SentFrame;

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Post(string uri, string postData, string contentType = "application/x-www-form-urlencoded") =>
            new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;
        public string GetRequestHeader(string name) => m_Headers.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent multiple times.");
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_SentFrame = Time.frameCount;
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            m_Task = Start();
            if (!s_Hooked) { s_Hooked = true; Engine.FrameStarted += Pump; }
            s_Pending.Add(this);
            return m_Op;
        }

        /// <summary>Stand-in's own: waits (in real time, at most the timeout) for the answers to the requests under way, so
        /// that a simulated clock does not outrun a local replacement.</summary>
        public static void WaitForAnswers(int millisecondsTimeout) =>
            Task.WaitAll(s_Pending.Select(r => (Task)r.m_Task).ToArray(), millisecondsTimeout);

        public void Dispose()
        {
            m_Cancel?.Cancel();
            s_Pending.Remove(this);
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        static Dictionary<string, string> LoadOverrides()
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (Environment.GetEnvironmentVariable("UNITY_WEB_HOST_OVERRIDES") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) d[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
            }
            Engine.Resetting += () => { s_Pending.Clear(); s_Hooked = false; };
            return d;
        }

        /// <summary>Where the request really goes: a file path (file://) or a loopback/replacement http URL; null if nowhere.</summary>
        static (string file, Uri http) Resolve(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return (null, null);
            if (u.IsFile) return (u.LocalPath, null);
            if (HostOverrides.TryGetValue(u.Host, out var baseUrl) || HostOverrides.TryGetValue(u.Authority, out baseUrl))
            {
                if (!Uri.TryCreate(baseUrl.TrimEnd('/') + u.PathAndQuery, UriKind.Absolute, out var r)) return (null, null);
                return r.IsFile ? (new Uri(baseUrl.TrimEnd('/') + u.AbsolutePath).LocalPath, null) : (null, r);
            }
            return (u.Scheme == "http" || u.Scheme == "https") && u.IsLoopback ? (null, u) : (null, null);
        }

        Task<(long, byte[], string)> Start()
        {
            var (file, http) = Resolve(url);
            if (file != null)
            {
                byte[] bytes = null;
                if (method == kHttpVerbGET || method == kHttpVerbHEAD) try { bytes = File.ReadAllBytes(file); } catch (Exception) { }
                else try { File.WriteAllBytes(file, uploadHandler?.data ?? new byte[0]); bytes = new byte[0]; } catch (Exception) { }
                return System.Threading.Tasks.Task.FromResult(bytes == null ? (0L, (byte[])null, "Cannot connect to destination host") : (200L, bytes, (string)null));
            }
            if (http == null)
            {
                Debug.LogWarning("UnityWebRequest: no local replacement for " + url + " (see UnityWebRequest.HostOverrides / UNITY_WEB_HOST_OVERRIDES)");
                return System.Threading.Tasks.Task.FromResult((0L, (byte[])null, "Cannot connect to destination host"));
            }
            var msg = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), http);
            if (uploadHandler?.data != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.data);
                msg.Content.Headers.TryAddWithoutValidation("Content-Type", GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream");
            }
            foreach (var h in m_Headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null && !h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            var token = m_Cancel.Token;
            return System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    using (var resp = await s_Http.SendAsync(msg, token))
                    {
                        var body = await resp.Content.ReadAsByteArrayAsync(token);
                        return ((long)resp.StatusCode, body, (string)null);
                    }
                }
                catch (OperationCanceledException) { return (0L, (byte[])null, timeout > 0 ? "Request timeout" : "Request aborted"); }
                catch (Exception) { return (0L, (byte[])null, "Cannot connect to destination host"); }
            });
        }

        static void Pump()
        {
            foreach (var r in s_Pending.ToArray())
            {
                if (!r.m_Task.IsCompleted || Time.frameCount <= r.m_SentFrame) continue;
                s_Pending.Remove(r);
                var (code, body, err) = r.m_Task.Result;
                r.Complete(code, body, err);
            }
        }

        void Complete(long code, byte[] body, string err)
        {
            if (isDone) return;
            responseCode = code;
            if (err != null) { result = Result.ConnectionError; error = err; }
            else
            {
                if (method != kHttpVerbHEAD) downloadHandler?.Receive(body ?? new byte[0]);
                if (code >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + code + " " + Reason(code); }
                else if (downloadHandler != null && downloadHandler.m_Error != null) { result = Result.DataProcessingError; error = downloadHandler.m_Error; }
                else result = Result.Success;
            }
            isDone = true;
            m_Op.Finish();
        }

        static string Reason(long code) => code switch
        {
            400 => "Bad Request", 401 => "Unauthorized", 403 => "Forbidden", 404 => "Not Found", 405 => "Method Not Allowed",
            408 => "Request Timeout", 429 => "Too Many Requests", 500 => "Internal Server Error", 502 => "Bad Gateway", 503 => "Service Unavailable",
            _ => "Error"
        };
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;
        internal string m_Error;
        public bool isDone { get; private set; }
        public byte[] data => m_Data;
        public string text => m_Data == null ? null : Encoding.UTF8.GetString(m_Data);
        public string error => m_Error;
        internal void Receive(byte[] bytes) { m_Data = bytes; try { Received(bytes); } catch (Exception e) { m_Error = e.Message; } isDone = true; }
        /// <summary>Turns the received bytes into the handler's content (a clip, a texture); sets m_Error on failure.</summary>
        internal virtual void Received(byte[] bytes) { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string m_Url;
        readonly AudioType m_Type;
        public AudioClip audioClip { get; private set; }
        public DownloadHandlerAudioClip(string url, AudioType audioType) { m_Url = url; m_Type = audioType; }

        /// <summary>
        /// Only WAV bytes become a clip here, whatever audio type was asked for. Unity also decodes
        /// MPEG and Ogg Vorbis downloads; here those get m_Error, so the request ends as a
        /// DataProcessingError.
        /// </summary>
        internal override void Received(byte[] bytes)
        {
            string name = "";
            try { name = Path.GetFileNameWithoutExtension(new Uri(m_Url).LocalPath); } catch (Exception) { }
            audioClip = AudioClip.FromWav(bytes, name);
            if (audioClip == null) m_Error = m_Type == AudioType.WAV || m_Type == AudioType.UNKNOWN ? "Error: Cannot create FMOD::Sound instance for clip \"" + m_Url + "\" (FMOD error: Unsupported file or audio format. )" : "Only WAV audio can be decoded here";
        }

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}

namespace UnityEngine
{
    /// <summary>The old web request, kept as Unity keeps it: a yieldable request with its text or error.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url) : this(url, null, (Dictionary<string, string>)null) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }
        public WWW(string url, byte[] postData, Hashtable headers)
            : this(url, postData, headers?.Cast<DictionaryEntry>().ToDictionary(e => e.Key.ToString(), e => e.Value?.ToString())) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            m_Request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST,
                new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        public string url { get; }
        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !m_Request.isDone;
        public string error => !m_Request.isDone ? null : m_Request.result == UnityWebRequest.Result.Success ? null : m_Request.error;
        public string text => m_Request.downloadHandler?.text ?? "";
        public void Dispose() => m_Request.Dispose();
    }
}
