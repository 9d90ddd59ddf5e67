// Stand-in for UnityEngine.WWW and WWWForm: real HTTP on a background task; a coroutine waits on it until isDone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public Dictionary<string, string> headers =>
            new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in fields)
                {
                    if (sb.Length > 0) sb.Append('&');
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class WWW : CustomYieldInstruction, IYieldDone, IDisposable
    {
        // How long a poll of isDone lets a running request finish in real time, so that a local
        // server's answer lands on the frame that first asks for it and runs repeat.
        const int PollWaitMs = 200;

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        byte[] body;
        string failure;
        Texture2D tex;
        AssetBundle bundle;
        Action<byte[]> onLoaded;

        public string url { get; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri target = WebHosts.Resolve(url, out failure);
            if (target == null)
                task = Task.CompletedTask;
            else
                task = Task.Run(() => Send(target, postData, headers));
        }

        WWW(string url, Task<byte[]> source)
        {
            this.url = url;
            task = source.ContinueWith(t =>
            {
                if (t.IsFaulted) failure = t.Exception.GetBaseException().Message;
                else body = t.Result;
            });
        }

        async Task Send(Uri target, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null) req.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (KeyValuePair<string, string> h in headers)
                        if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                            req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using (HttpResponseMessage res = await WebHosts.Client.SendAsync(req, cancel.Token))
                {
                    byte[] bytes = await res.Content.ReadAsByteArrayAsync(cancel.Token);
                    if (!res.IsSuccessStatusCode) failure = WebHosts.StatusError(res.StatusCode, res.ReasonPhrase);
                    body = bytes;
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested) { failure = "Request aborted"; }
            catch (Exception e) { failure = e.GetBaseException().Message; }
        }

        public bool isDone
        {
            get
            {
                if (!task.IsCompleted) task.Wait(PollWaitMs);
                if (!task.IsCompleted) return false;
                // In this stub the CRC check and the cache write run on the first poll that finds
                // the request finished. Anything that reads isDone polls, and so do keepWaiting,
                // progress, error, bytes and text. In Unity they run when the download ends. If
                // nothing polls, nothing is cached here.
                if (onLoaded != null && failure == null) { Action<byte[]> a = onLoaded; onLoaded = null; a(body); }
                return true;
            }
        }
        public override bool keepWaiting => !isDone;
        /// <summary>
        /// In this stub progress is only ever 0 or 1, unlike Unity, which reports the share
        /// downloaded so far while the request runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public string error => isDone ? failure : null;
        public byte[] bytes => isDone && body != null ? body : new byte[0];

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        // Pictures are not decoded: the texture is a blank of the picture's size.
        public Texture2D texture
        {
            get
            {
                if (tex == null)
                {
                    tex = new Texture2D(2, 2);
                    LoadImageIntoTexture(tex);
                }
                return tex;
            }
        }

        public void LoadImageIntoTexture(Texture2D target)
        {
            if (ImageSize(bytes, out int w, out int h)) target.Resize(w, h);
            else target.Resize(8, 8); // Unity shows a small "?" texture for data that is no picture
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && isDone && failure == null) bundle = AssetBundle.FromBytes(url, bytes);
                return bundle;
            }
        }

        public void Dispose()
        {
            if (!task.IsCompleted) cancel.Cancel();
        }

        // Bundles are kept in the cache folder by url and version; a cached version is read from disk.
        public static WWW LoadFromCacheOrDownload(string url, int version) => LoadFromCacheOrDownload(url, version, 0u);
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) => FromCache(url, Caching.VersionKey(version), crc);

        static WWW FromCache(string url, string version, uint crc)
        {
            string path = Caching.PathOf(url, version);
            if (File.Exists(path))
                return new WWW(url, Task.FromResult(File.ReadAllBytes(path)));
            WWW www = new WWW(url);
            www.onLoaded = data =>
            {
                if (crc != 0 && Caching.Crc32(data) != crc)
                {
                    www.failure = "CRC Mismatch. Provided " + crc + ", calculated " + Caching.Crc32(data) + " from data";
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, data);
            };
            return www;
        }

        // Width and height from a PNG or JPEG header.
        static bool ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return true;
            }
            if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length && b[i] == 0xFF)
                {
                    byte marker = b[i + 1];
                    int len = b[i + 2] << 8 | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = b[i + 5] << 8 | b[i + 6]; w = b[i + 7] << 8 | b[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }
}
