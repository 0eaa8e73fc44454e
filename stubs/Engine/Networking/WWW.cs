// Stand-in for the Unity engine's WWW (obsolete download class): a GET through the same web layer, yieldable until the reply has arrived.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly UnityWebRequest request;
        private Texture2D loadedTexture;

        public WWW(string url)
        {
            this.url = url;
            request = UnityWebRequest.Get(url);
            request.SendWebRequest();
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            request = UnityWebRequest.Post(url, form);
            request.SendWebRequest();
        }

        public string url { get; private set; }

        public bool isDone
        {
            get { return request.isDone; }
        }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
        }

        public float progress
        {
            get { return request.downloadProgress; }
        }

        /// <summary>Null while running or when the request succeeded.</summary>
        public string error
        {
            get
            {
                if (!request.isDone)
                {
                    return null;
                }
                if (request.isNetworkError || request.isHttpError)
                {
                    return request.error ?? (request.responseCode + " Error");
                }
                return null;
            }
        }

        public byte[] bytes
        {
            get { return request.isDone && request.downloadHandler.data != null ? request.downloadHandler.data : new byte[0]; }
        }

        public string text
        {
            get { return request.isDone ? Encoding.UTF8.GetString(bytes) : ""; }
        }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                string type = request.GetResponseHeader("Content-Type");
                if (type != null)
                {
                    headers["CONTENT-TYPE"] = type;
                }
                return headers;
            }
        }

        /// <summary>A Texture2D made from the downloaded image (blank pixels of the image's size).</summary>
        public Texture2D texture
        {
            get
            {
                if (loadedTexture == null)
                {
                    loadedTexture = new Texture2D(2, 2);
                    loadedTexture.LoadImage(bytes);
                }
                return loadedTexture;
            }
        }

        /// <summary>A silent clip named after the url (audio is not decoded).</summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            return AudioClip.Create(url, 44100, 1, 44100, stream);
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            return GetAudioClip(threeD, stream, AudioType.UNKNOWN);
        }

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
