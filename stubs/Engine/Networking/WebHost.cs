// Stand-in for the Unity engine's web transport: hands requests on to one shared HttpClient and points them at SERVER_URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>What a finished request hands back to the loop.</summary>
    internal class WebReply
    {
        public long code;
        public byte[] body;
        public string error;
        public bool networkError;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal static class WebHost
    {
        /// <summary>
        /// With AllowAutoRedirect off, a 3xx reply is handed back as it is; Unity follows redirects
        /// by default, up to the request's redirectLimit.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            AllowAutoRedirect = false,
            UseCookies = false
        })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        /// <summary>
        /// With SERVER_URL set, an http(s) or ws(s) url keeps its path and query and goes to that address.
        /// Without it only loopback hosts are reached; null means the url may not be contacted.
        /// </summary>
        public static Uri Redirect(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            string server = Environment.GetEnvironmentVariable("SERVER_URL");
            if (!string.IsNullOrEmpty(server))
            {
                Uri target = new Uri(server.TrimEnd('/') + "/");
                string scheme = target.Scheme;
                if (uri.Scheme == "ws" || uri.Scheme == "wss")
                {
                    scheme = target.Scheme == "https" ? "wss" : "ws";
                }
                string basePath = target.AbsolutePath.TrimEnd('/');
                return new Uri(scheme + "://" + target.Authority + basePath + uri.PathAndQuery);
            }
            // Without SERVER_URL, a url naming any host other than loopback gets null, which Send
            // turns into the network error "Cannot resolve destination host"; Unity would contact
            // that host.
            return uri.IsLoopback ? uri : null;
        }

        /// <summary>True for file:// urls and plain paths, which are read from the disk.</summary>
        public static bool IsLocal(string url, out string path)
        {
            path = null;
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = new Uri(url).LocalPath;
                return true;
            }
            if (Path.IsPathRooted(url) && !url.Contains("://"))
            {
                path = url;
                return true;
            }
            return false;
        }

        /// <summary>Runs one request on a worker thread; never throws.</summary>
        public static async Task<WebReply> Send(string url, string method, Dictionary<string, string> headers, byte[] body, string contentType, int timeoutSeconds)
        {
            WebReply reply = new WebReply();
            string path;
            if (IsLocal(url, out path))
            {
                if (File.Exists(path))
                {
                    reply.code = 200;
                    reply.body = File.ReadAllBytes(path);
                }
                else
                {
                    reply.networkError = true;
                    reply.error = "Cannot connect to destination host";
                }
                return reply;
            }
            Uri target = Redirect(url);
            if (target == null)
            {
                reply.networkError = true;
                reply.error = "Cannot resolve destination host";
                return reply;
            }
            using (CancellationTokenSource cts = timeoutSeconds > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds)) : new CancellationTokenSource())
            using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), target))
            {
                if (body != null)
                {
                    request.Content = new ByteArrayContent(body);
                    if (!string.IsNullOrEmpty(contentType))
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                }
                foreach (KeyValuePair<string, string> header in headers)
                {
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null)
                        {
                            request.Content.Headers.Remove("Content-Type");
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", header.Value);
                        }
                        continue;
                    }
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value ?? "") && request.Content != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value ?? "");
                    }
                }
                try
                {
                    using (HttpResponseMessage response = await client.SendAsync(request, cts.Token).ConfigureAwait(false))
                    {
                        reply.code = (long)response.StatusCode;
                        reply.body = await response.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
                        {
                            reply.headers[header.Key] = string.Join(", ", header.Value);
                        }
                        foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
                        {
                            reply.headers[header.Key] = string.Join(", ", header.Value);
                        }
                        if (reply.code >= 400)
                        {
                            reply.error = "HTTP/1.1 " + reply.code + " " + response.ReasonPhrase;
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    reply.networkError = true;
                    reply.error = "Request timeout";
                }
                catch (Exception e)
                {
                    reply.networkError = true;
                    reply.error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message;
                }
            }
            return reply;
        }
    }
}
