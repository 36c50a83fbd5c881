// Stand-in for Unity's UnityEngine.WWW and WWWForm (engine not rebuilt): real HTTP through
// System.Net.Http, in the background: a GET, or a POST of the form's fields as
// application/x-www-form-urlencoded. isDone turns true when the reply has arrived; error is set for an
// HTTP status of 400 or more ("404 Not Found") or a network failure. Only this machine is reached
// (127.0.0.1 / localhost); another host fails as unreachable without any network use. Images, sound
// and bundles in a reply are not decoded: texture, GetAudioClip and assetBundle give blank placeholders.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false });

        readonly string address;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        // Requests still on their way, for Engine.RunUntil.
        internal static int inFlight;
        // As in Unity, a request is never done in the frame that started it.
        readonly int startFrame = Engine.CurrentFrame;
        byte[] body;
        string failure;
        AssetBundle bundle;
        // Set by LoadFromCacheOrDownload: the reply is kept in Caching under this version.
        int cacheVersion = -1;

        public WWW(string url)
        {
            address = url;
            Begin(() => new HttpRequestMessage(HttpMethod.Get, url));
        }

        public WWW(string url, WWWForm form)
        {
            address = url;
            if (form == null)
            {
                Begin(() => new HttpRequestMessage(HttpMethod.Get, url));
                return;
            }
            var fields = new List<KeyValuePair<string, string>>(form.fields);
            Begin(() => new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(fields) });
        }

        WWW(string url, int version)
        {
            address = url;
            cacheVersion = version;
            Begin(() => new HttpRequestMessage(HttpMethod.Get, url));
        }

        WWW(string url, byte[] cached)
        {
            address = url;
            Finish(cached, null);
        }

        public bool isDone => done && Engine.CurrentFrame > startFrame;

        public string error => isDone ? failure : null;

        public string text
        {
            get
            {
                if (!isDone || body == null)
                    return "";
                return new UTF8Encoding(false).GetString(body).TrimStart('\uFEFF');
            }
        }

        public Texture2D texture => (Texture2D)Engine.Blank(typeof(Texture2D), address);

        public Texture2D textureNonReadable => texture;

        public AudioClip GetAudioClip() => (AudioClip)Engine.Blank(typeof(AudioClip), address);

        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || failure != null)
                    return null;
                if (bundle == null)
                    bundle = new AssetBundle { name = address };
                return bundle;
            }
        }

        public void Dispose() => cancel.Cancel();

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        // A bundle already kept in Caching under that version is not downloaded again.
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            if (Caching.IsVersionCached(url, version))
                return new WWW(url, Caching.Get(url));
            return new WWW(url, version);
        }

        void Begin(Func<HttpRequestMessage> request)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                Finish(null, "Malformed URL");
                return;
            }
            if (!uri.IsLoopback)
            {
                Finish(null, "Cannot resolve destination host");
                return;
            }
            Interlocked.Increment(ref inFlight);
            Task.Run(async () =>
            {
                try
                {
                    using (HttpRequestMessage message = request())
                    using (HttpResponseMessage response = await client.SendAsync(message, cancel.Token))
                    {
                        byte[] reply = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        int status = (int)response.StatusCode;
                        Finish(reply, status >= 400 ? status + " " + response.ReasonPhrase : null);
                    }
                }
                catch (Exception e)
                {
                    Finish(null, e is OperationCanceledException ? "Aborted" : e.GetBaseException().Message);
                }
                finally
                {
                    Interlocked.Decrement(ref inFlight);
                }
            });
        }

        void Finish(byte[] reply, string errorText)
        {
            body = reply;
            failure = errorText;
            if (errorText == null && cacheVersion >= 0)
                Caching.Store(address, cacheVersion, reply);
            done = true;
        }
    }

    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
    }
}
