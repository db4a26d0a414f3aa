// Stand-in for the Unity engine's legacy WWW: a real HTTP request through HttpClient. Requests started
// in a frame are awaited before the next frame, so runs are repeatable.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<WWW> _pending = new List<WWW>();
        readonly Task<HttpResponseMessage> _task;

        public string url { get; }
        /// <summary>
        /// Stays false until CompletePending runs, even once the response has arrived, whereas
        /// Unity sets it as soon as the download finishes.
        /// </summary>
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
        public int size => bytes?.Length ?? 0;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (headers != null)
                foreach (var h in headers)
                    if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value)) req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            try { _task = _http.SendAsync(req); }
            catch (Exception e) { Finish(null, e); return; }
            _pending.Add(this);
        }

        void Finish(HttpResponseMessage resp, Exception e)
        {
            isDone = true;
            if (e != null) { error = (e.InnerException ?? e).Message; return; }
            foreach (var h in resp.Headers.Concat(resp.Content.Headers)) responseHeaders[h.Key] = string.Join(",", h.Value);
            bytes = resp.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
            if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
        }

        /// <summary>Waits for every request started so far and fills in its result.</summary>
        internal static void CompletePending()
        {
            foreach (WWW w in _pending.ToArray())
            {
                try { w.Finish(w._task.GetAwaiter().GetResult(), null); }
                catch (Exception e) { w.Finish(null, e); }
            }
            _pending.Clear();
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose aborts a request still in progress, while this one
        /// stays pending and is still completed.
        /// </summary>
        public void Dispose() { }
    }
}
