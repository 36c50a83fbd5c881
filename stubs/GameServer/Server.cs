// Stand-in for the game's server (not rebuilt): a plain HTTP server on 127.0.0.1 that answers each
// request by its path with the JSON file of that path under a folder (/api/auth/login ->
// <folder>/api/auth/login.json, /api -> <folder>/api.json), 404 where there is none, and logs each
// request with its query and form fields. It keeps no state: the same path gets the same reply.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace GameServer
{
    public sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        readonly Action<string> log;

        public int Port { get; }

        /// <summary>The address to give the client (GAME_SERVER), e.g. http://127.0.0.1:5123.</summary>
        public string Address => "http://127.0.0.1:" + Port;

        /// <summary>Starts listening on 127.0.0.1 at port (0: a free one); log gets one line a request.</summary>
        public Server(string folder, int port, Action<string> log)
        {
            this.folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar);
            this.log = log ?? (_ => { });
            Port = port != 0 ? port : FreePort();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Serve);
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    log("[server] " + e.Message);
                }
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string form = "";
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    form = reader.ReadToEnd();
            }
            string file = Path.GetFullPath(Path.Combine(folder, path.TrimStart('/') + ".json"));
            bool found = path.Length > 0 && file.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(file);
            byte[] body = found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("not found");

            log(string.Format("[server] {0} {1} query={2} form={3} -> {4}", request.HttpMethod, path,
                Fields(request.Url.Query.TrimStart('?')), Fields(form), found ? 200 : 404));

            HttpListenerResponse response = context.Response;
            response.StatusCode = found ? 200 : 404;
            response.ContentType = found ? "application/json; charset=utf-8" : "text/plain";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        // "a=1&b=x%20y" -> "{a=1, b=x y}"
        static string Fields(string encoded)
        {
            var fields = HttpUtility.ParseQueryString(encoded);
            var text = new StringBuilder("{");
            foreach (string key in fields.AllKeys)
            {
                if (text.Length > 1)
                    text.Append(", ");
                text.Append(key).Append('=').Append(fields[key]);
            }
            return text.Append('}').ToString();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
