// Stand-in for the Unity engine's UnityWebRequest: the call runs on HttpClient off the loop and its reply is applied on the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";

        private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, string> responseHeaders;
        private UnityWebRequestAsyncOperation operation;

        public string url { get; set; }

        public string method { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        /// <summary>
        /// Nothing in this stub reads the certificate handler, so it has no say over which server
        /// certificates are accepted; in Unity, a set handler's ValidateCertificate decides that
        /// for https requests.
        /// </summary>
        public CertificateHandler certificateHandler { get; set; }

        /// <summary>Seconds; 0 waits for ever.</summary>
        public int timeout { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; }

        public bool disposeUploadHandlerOnDispose { get; set; }

        public bool disposeCertificateHandlerOnDispose { get; set; }

        public bool isDone { get; private set; }

        public bool isNetworkError { get; private set; }

        public bool isHttpError
        {
            get { return responseCode >= 400; }
        }

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public UnityWebRequest()
        {
            method = kHttpVerbGET;
            disposeDownloadHandlerOnDispose = true;
            disposeUploadHandlerOnDispose = true;
            disposeCertificateHandlerOnDispose = true;
        }

        public UnityWebRequest(string url) : this()
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method) : this(url)
        {
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>A multipart/form-data POST of the given sections.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            string boundary = "----stand-in-" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            foreach (IMultipartFormSection section in multipartFormSections)
            {
                StringBuilder head = new StringBuilder();
                head.Append("--").Append(boundary).Append("\r\n");
                head.Append("Content-Disposition: form-data; name=\"").Append(section.sectionName).Append('"');
                if (!string.IsNullOrEmpty(section.fileName))
                {
                    head.Append("; filename=\"").Append(section.fileName).Append('"');
                }
                head.Append("\r\n");
                if (!string.IsNullOrEmpty(section.contentType))
                {
                    head.Append("Content-Type: ").Append(section.contentType).Append("\r\n");
                }
                head.Append("\r\n");
                byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
                body.Write(headBytes, 0, headBytes.Length);
                byte[] data = section.sectionData ?? new byte[0];
                body.Write(data, 0, data.Length);
                body.Write(Encoding.ASCII.GetBytes("\r\n"), 0, 2);
            }
            byte[] tail = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");
            body.Write(tail, 0, tail.Length);
            UploadHandlerRaw upload = new UploadHandlerRaw(body.ToArray());
            upload.contentType = "multipart/form-data; boundary=" + boundary;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public void SetRequestHeader(string name, string value)
        {
            requestHeaders[name] = value;
        }

        /// <summary>
        /// Starts the call on a worker thread; the reply is applied through EngineLoop.Post, so isDone,
        /// responseCode and the handler's data change only on the loop.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second send here hands back the first operation, while Unity throws
            // InvalidOperationException because the request was already sent.
            if (operation != null)
            {
                return operation;
            }
            operation = new UnityWebRequestAsyncOperation(this);
            byte[] body = uploadHandler != null ? uploadHandler.data : null;
            string contentType = uploadHandler != null ? uploadHandler.contentType : null;
            if (body != null && contentType == null)
            {
                contentType = "application/octet-stream";
            }
            Dictionary<string, string> headers = new Dictionary<string, string>(requestHeaders, StringComparer.OrdinalIgnoreCase);
            string requestUrl = url;
            string requestMethod = method;
            int seconds = timeout;
            Task.Run(async () =>
            {
                WebReply reply = await WebHost.Send(requestUrl, requestMethod, headers, body, contentType, seconds).ConfigureAwait(false);
                EngineLoop.Post(() => Apply(reply));
            });
            return operation;
        }

        private void Apply(WebReply reply)
        {
            responseCode = reply.code;
            responseHeaders = reply.headers;
            isNetworkError = reply.networkError;
            error = reply.error;
            if (downloadHandler != null && !isNetworkError)
            {
                try
                {
                    downloadHandler.Receive(reply.body);
                }
                catch (Exception e)
                {
                    error = e.Message;
                    isNetworkError = true;
                }
            }
            isDone = true;
            operation.Finish();
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
            if (disposeCertificateHandlerOnDispose && certificateHandler != null)
            {
                certificateHandler.Dispose();
            }
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>The body is kept as bytes; the sound itself is not decoded (audio is silent).</summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            // audioType is ignored and the handler is a plain DownloadHandlerBuffer; Unity
            // attaches a DownloadHandlerAudioClip made for that type, which decodes the sound into
            // a clip.
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }
    }
}
