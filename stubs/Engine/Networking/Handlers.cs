// Stand-in for the Unity engine's web request handlers: upload bodies, download buffers and files, certificate checks.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }

        public string contentType { get; set; }

        public void Dispose()
        {
        }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }

    public class DownloadHandler : IDisposable
    {
        private byte[] received;

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        public bool isDone { get; private set; }

        protected virtual byte[] GetData()
        {
            return received;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        /// <summary>Called on the loop once the whole body has arrived.</summary>
        internal virtual void Receive(byte[] body)
        {
            received = body ?? new byte[0];
            isDone = true;
        }

        public virtual void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Writes the body to a file, creating its folders; data and text stay empty as in Unity.</summary>
    public class DownloadHandlerFile : DownloadHandler
    {
        private readonly string path;

        public DownloadHandlerFile(string path)
        {
            this.path = path;
        }

        protected override byte[] GetData()
        {
            return null;
        }

        internal override void Receive(byte[] body)
        {
            // The whole body is written at once, after it has all arrived. Unity's
            // DownloadHandlerFile writes to the file while the data comes in.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllBytes(path, body ?? new byte[0]);
            base.Receive(null);
        }
    }

    /// <summary>Kept on the request; loopback traffic uses no TLS, so it is never asked.</summary>
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }

    public interface IMultipartFormSection
    {
        string sectionName { get; }

        byte[] sectionData { get; }

        string fileName { get; }

        string contentType { get; }
    }

    public class MultipartFormDataSection : IMultipartFormSection
    {
        private readonly string name;
        private readonly byte[] bytes;

        public MultipartFormDataSection(string name, string data)
        {
            this.name = name;
            bytes = Encoding.UTF8.GetBytes(data ?? "");
        }

        public string sectionName
        {
            get { return name; }
        }

        public byte[] sectionData
        {
            get { return bytes; }
        }

        public string fileName
        {
            get { return null; }
        }

        public string contentType
        {
            get { return "text/plain; charset=utf-8"; }
        }
    }
}
