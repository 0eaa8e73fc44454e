// Stand-in for the game's servers (sdk-api, platform-api, log-center, image and update hosts): answers every request from a data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>
    /// The servers' stand-in on a loopback port. It computes nothing: every answer comes from the
    /// data file, a JSON object with one entry per "METHOD /path" (the whole response), plus an
    /// optional "files" object mapping paths to local files (relative to the data file).
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        // A fully transparent 1x1 PNG, the answer to every image request.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

        private const string LogPath = "/am/log/v1/json";

        private readonly WebApplication app;
        private readonly ServerData data;
        private readonly List<string> requests = new List<string>();
        private readonly object logLock = new object();
        private bool disposed;

        /// <summary>Base address, e.g. "http://127.0.0.1:54321".</summary>
        public string Url { get; private set; }

        /// <summary>Full path of the data file in use.</summary>
        public string DataFile { get; private set; }

        /// <summary>Every logged line so far (without the "[server] " prefix), oldest first.</summary>
        public string[] Requests
        {
            get
            {
                lock (logLock)
                {
                    return requests.ToArray();
                }
            }
        }

        private ServerHost(WebApplication app, ServerData data, string dataFile)
        {
            this.app = app;
            this.data = data;
            DataFile = dataFile;
        }

        /// <summary>
        /// Loads the data file (default: data.json next to this assembly), binds
        /// http://127.0.0.1:port (0 = a free port) and returns once listening.
        /// </summary>
        public static ServerHost Start(string dataFile = null, int port = 0)
        {
            string path = Path.GetFullPath(string.IsNullOrEmpty(dataFile)
                ? Path.Combine(AppContext.BaseDirectory, "data.json")
                : dataFile);
            ServerData data = ServerData.Load(path);

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                Args = new string[0],
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            // The host must not take over Ctrl+C of the process it runs in (the player).
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.SuppressStatusMessages(true);
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));

            WebApplication app = builder.Build();
            ServerHost host = new ServerHost(app, data, path);
            app.UseWebSockets();
            app.Run(host.Handle);
            app.StartAsync().GetAwaiter().GetResult();
            host.Url = app.Urls.First().TrimEnd('/');
            return host;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            try
            {
                app.StopAsync().GetAwaiter().GetResult();
            }
            finally
            {
                ((IAsyncDisposable)app).DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        public static int Main(string[] args)
        {
            string dataFile = null;
            int port = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFile = args[++i];
                }
                else if (args[i] == "--port" && i + 1 < args.Length)
                {
                    port = int.Parse(args[++i]);
                }
                else
                {
                    Console.Error.WriteLine("usage: Server [--data FILE] [--port N]");
                    return 2;
                }
            }

            using (ManualResetEventSlim stop = new ManualResetEventSlim(false))
            using (ServerHost host = Start(dataFile, port))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                Console.Out.WriteLine(host.Url);
                Console.Out.Flush();
                stop.Wait();
            }
            return 0;
        }

        private void Log(string line)
        {
            lock (logLock)
            {
                requests.Add(line);
                Console.Out.WriteLine("[server] " + line);
                Console.Out.Flush();
            }
        }

        private async Task Handle(HttpContext context)
        {
            HttpRequest request = context.Request;
            string path = NormalizePath(request.Path.Value);

            if (context.WebSockets.IsWebSocketRequest)
            {
                await Echo(context, path);
                return;
            }

            string body = await ReadBody(request);
            string line = request.Method + " " + request.Path.Value + request.QueryString.Value;
            if (body.Length > 0)
            {
                line += " " + body;
            }
            Log(line);

            HttpResponse response = context.Response;
            string method = request.Method.ToUpperInvariant();

            // 1. Files listed in the data: served as they are (a null value answers a blank PNG).
            string file;
            if (method == "GET" && data.Files.TryGetValue(path, out file))
            {
                if (file == null)
                {
                    await Send(response, 200, "image/png", BlankPng);
                }
                else if (File.Exists(file))
                {
                    await Results.File(file, ContentTypeOf(file), null, null, null, true).ExecuteAsync(context);
                }
                else
                {
                    await SendJson(response, 404, NotFound(method, path));
                }
                return;
            }

            // 2. An entry for the exact path.
            string answer = data.Find(method, path, false);

            // 3. Images (avatars, QR codes, icons): a blank PNG.
            if (answer == null && method == "GET" && IsImage(path))
            {
                await Send(response, 200, "image/png", BlankPng);
                return;
            }

            // 4. The longest entry whose path is a prefix (paths ending in an id).
            if (answer == null)
            {
                answer = data.Find(method, path, true);
            }

            // 5. The analytics upload is always accepted.
            if (answer == null && path == LogPath)
            {
                answer = "{\"code\":200}";
            }

            if (answer == null)
            {
                await SendJson(response, 404, NotFound(method, path));
                return;
            }

            string text;
            if (ServerData.IsRawText(answer, out text))
            {
                await Send(response, 200, ContentTypeOf(path), Encoding.UTF8.GetBytes(text));
            }
            else
            {
                await SendJson(response, 200, answer);
            }
        }

        private async Task Echo(HttpContext context, string path)
        {
            Log("WS " + path + " open");
            CancellationToken token = context.RequestAborted;
            try
            {
                using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
                {
                    byte[] buffer = new byte[16 * 1024];
                    while (socket.State == WebSocketState.Open)
                    {
                        using (MemoryStream message = new MemoryStream())
                        {
                            WebSocketReceiveResult result;
                            do
                            {
                                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                                message.Write(buffer, 0, result.Count);
                            }
                            while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

                            if (result.MessageType == WebSocketMessageType.Close)
                            {
                                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", token);
                                break;
                            }
                            byte[] bytes = message.ToArray();
                            Log("WS " + path + " " + result.MessageType.ToString().ToLowerInvariant() + " " + bytes.Length + " bytes");
                            await socket.SendAsync(new ArraySegment<byte>(bytes), result.MessageType, true, token);
                        }
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is IOException)
            {
                // The client went away; nothing to answer.
            }
            Log("WS " + path + " closed");
        }

        private static async Task<string> ReadBody(HttpRequest request)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                await request.Body.CopyToAsync(memory);
                string text = Encoding.UTF8.GetString(memory.ToArray());
                // One log line per request: line breaks (multipart bodies) become spaces.
                return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Trim();
            }
        }

        private static Task SendJson(HttpResponse response, int status, string json)
        {
            return Send(response, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(json));
        }

        private static async Task Send(HttpResponse response, int status, string contentType, byte[] bytes)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength = bytes.Length;
            await response.Body.WriteAsync(bytes, 0, bytes.Length);
        }

        private static string NotFound(string method, string path)
        {
            return "{\"code\":404,\"message\":" + JsonSerializer.Serialize("no data for " + method + " " + path) + ",\"data\":null}";
        }

        /// <summary>
        /// Decoded path without trailing blanks, so "/luckyday/api/card/count " matches whether the
        /// space arrives as %20 or trimmed.
        /// </summary>
        internal static string NormalizePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "/";
            }
            if (path.IndexOf('%') >= 0)
            {
                path = Uri.UnescapeDataString(path);
            }
            path = path.TrimEnd();
            return path.Length == 0 ? "/" : path;
        }

        private static bool IsImage(string path)
        {
            string ext = Path.GetExtension(path).ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg";
        }

        private static string ContentTypeOf(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".json":
                    return "application/json; charset=utf-8";
                case ".xml":
                    return "application/xml; charset=utf-8";
                case ".zip":
                    return "application/zip";
                case ".png":
                    return "image/png";
                case ".jpg":
                case ".jpeg":
                    return "image/jpeg";
                case ".txt":
                    return "text/plain; charset=utf-8";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>A host lifetime that leaves the process's signals alone.</summary>
        private sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }

            public Task StopAsync(CancellationToken cancellationToken)
            {
                return Task.CompletedTask;
            }
        }
    }

    /// <summary>
    /// The parsed data file: entries by method (path → raw JSON of the whole response) and the
    /// "files" section (path → full file name, or null for a blank PNG).
    /// </summary>
    internal sealed class ServerData
    {
        private readonly Dictionary<string, Dictionary<string, string>> entries =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();

        public static ServerData Load(string file)
        {
            ServerData data = new ServerData();
            string folder = Path.GetDirectoryName(file);
            JsonDocumentOptions options = new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip
            };
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    if (property.Name == "files")
                    {
                        foreach (JsonProperty entry in property.Value.EnumerateObject())
                        {
                            string value = entry.Value.ValueKind == JsonValueKind.String ? entry.Value.GetString() : null;
                            string target = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(Path.Combine(folder, value));
                            data.Files[PathOf(entry.Name)] = target;
                        }
                        continue;
                    }
                    int space = property.Name.IndexOf(' ');
                    if (space <= 0)
                    {
                        // Not a "METHOD /path" key (a comment, say): ignored.
                        continue;
                    }
                    string method = property.Name.Substring(0, space).Trim();
                    string path = PathOf(property.Name.Substring(space + 1));
                    Dictionary<string, string> byPath;
                    if (!data.entries.TryGetValue(method, out byPath))
                    {
                        byPath = new Dictionary<string, string>();
                        data.entries[method] = byPath;
                    }
                    byPath[path] = Compact(property.Value);
                }
            }
            return data;
        }

        /// <summary>
        /// The answer for method and path: the exact entry, or (prefix) the longest entry whose
        /// path is a prefix of the request path at a '/' boundary.
        /// </summary>
        public string Find(string method, string path, bool prefix)
        {
            Dictionary<string, string> byPath;
            if (!entries.TryGetValue(method, out byPath))
            {
                return null;
            }
            string answer;
            if (!prefix)
            {
                return byPath.TryGetValue(path, out answer) ? answer : null;
            }
            string best = null;
            foreach (string key in byPath.Keys)
            {
                if (key.Length < path.Length && path.StartsWith(key, StringComparison.Ordinal)
                    && (key.EndsWith("/") || path[key.Length] == '/')
                    && (best == null || key.Length > best.Length))
                {
                    best = key;
                }
            }
            return best == null ? null : byPath[best];
        }

        // The entry's JSON on one line, non-ASCII text kept as it is.
        private static string Compact(JsonElement value)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(memory, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    value.WriteTo(writer);
                }
                return Encoding.UTF8.GetString(memory.ToArray());
            }
        }

        /// <summary>An entry whose value is a JSON string is served as that text (XML, say).</summary>
        public static bool IsRawText(string answer, out string text)
        {
            text = null;
            if (answer.Length == 0 || answer[0] != '"')
            {
                return false;
            }
            text = JsonSerializer.Deserialize<string>(answer);
            return true;
        }

        // A key may be a path or a whole URL; either way only its path counts.
        private static string PathOf(string key)
        {
            key = key.Trim();
            Uri uri;
            if (key.StartsWith("http", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(key, UriKind.Absolute, out uri))
            {
                key = uri.AbsolutePath;
            }
            int query = key.IndexOf('?');
            if (query >= 0)
            {
                key = key.Substring(0, query);
            }
            return ServerHost.NormalizePath(key);
        }
    }
}
