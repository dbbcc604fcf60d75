// Stand-in for TapMonster's game server: HttpListener host, the {item, error} envelope, state in memory and in one JSON file.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Web;

namespace TapMonster.GameServer
{
    /// <summary>An error reply, {"item":null,"error":{"code":Code,"message":Message}}, sent with HTTP status Status.</summary>
    public class ApiError : Exception
    {
        public const int BadRequest = 400, BadToken = 401, Refused = 403, NotFound = 404, Conflict = 409;

        public ApiError(int code, string message) : base(message) { Code = code; }
        public int Code { get; }
        /// <summary>200 as a rule: the client reads the envelope (ApiExtensions.ThrowIfError).</summary>
        public int Status { get; set; } = 200;
    }

    /// <summary>The game's server for the client's 14 API calls (ApiHelper: all parameters in the query, GET or POST) and the weapon images.</summary>
    public partial class Server
    {
        /// <summary>The weapon images (GET /weapons/NAME.png) are blank placeholders: one transparent pixel (the art is missing).</summary>
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");
        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly string stateFile;
        readonly object gate = new object();
        readonly State state = new State();
        HttpListener listener;
        Thread loop;

        public Server(string stateFile = null)
        {
            this.stateFile = stateFile;
            if (stateFile != null && File.Exists(stateFile))
                state = JsonSerializer.Deserialize<State>(File.ReadAllText(stateFile)) ?? new State();
        }

        /// <summary>The server's clock; tests may move it.</summary>
        public Func<DateTimeOffset> Now { get; set; } = () => DateTimeOffset.UtcNow;

        /// <summary>Where one line per request goes (none when null).</summary>
        public TextWriter Log { get; set; }

        public void Start(int port)
        {
            var l = listener = new HttpListener();
            l.Prefixes.Add($"http://127.0.0.1:{port}/");
            l.Start();
            (loop = new Thread(() => Listen(l)) { IsBackground = true, Name = "GameServer" }).Start();
        }

        public void Stop()
        {
            listener?.Close();
            loop?.Join();
            (listener, loop) = (null, null);
        }

        /// <summary>An operator's grant (support, compensation): not reachable over HTTP.</summary>
        public void GrantDiamonds(string userId, int pay, int free)
        {
            lock (gate)
            {
                var u = state.Users[userId];
                (u.PayDiamond, u.FreeDiamond, u.UpdateTime) = (u.PayDiamond + pay, u.FreeDiamond + free, Now().ToUnixTimeSeconds());
                Saved();
            }
        }

        void Listen(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = l.GetContext(); }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Reply(context));
            }
        }

        void Reply(HttpListenerContext context)
        {
            var request = context.Request;
            if (request.Url.AbsolutePath.StartsWith("/weapons/") && request.Url.AbsolutePath.EndsWith(".png"))
            {
                Log?.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> 200");
                context.Response.ContentType = "image/png";
                context.Response.Close(BlankPng, false);
                return;
            }
            var query = HttpUtility.ParseQueryString(request.Url.Query, Encoding.UTF8);
            var buffer = new MemoryStream();
            request.InputStream.CopyTo(buffer);
            int status = 200;
            object reply;
            ApiError error = null;
            try
            {
                lock (gate) reply = new { item = Handle(request.Url.AbsolutePath, query, buffer.ToArray()), error = (object)null };
            }
            catch (Exception e)
            {
                error = e as ApiError ?? new ApiError(500, e.Message) { Status = 500 };
                status = error.Status;
                reply = new { item = (object)null, error = new { code = error.Code, message = error.Message } };
            }
            Log?.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {status}{(error == null ? "" : $" error {error.Code} {error.Message}")}");

            try
            {
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.Close(JsonSerializer.SerializeToUtf8Bytes(reply, JsonOptions), false);
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is IOException) { }
        }

        /// <summary>Writes the state file (when there is one) after a change and returns the reply's item.</summary>
        object Saved(object item = null)
        {
            if (stateFile == null) return item;
            File.WriteAllText(stateFile + ".tmp", JsonSerializer.Serialize(state, JsonOptions));
            File.Move(stateFile + ".tmp", stateFile, true);
            return item;
        }

        static string Required(NameValueCollection q, string key) => q[key] ?? throw new ApiError(ApiError.BadRequest, "missing parameter: " + key);

        static int Int(NameValueCollection q, string key) => int.TryParse(Required(q, key), System.Globalization.NumberStyles.AllowLeadingSign,
            System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : throw new ApiError(ApiError.BadRequest, "not an integer: " + key);
    }
}
