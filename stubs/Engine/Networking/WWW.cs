// Stand-in for the Unity engine's WWW (obsolete download class): a GET through the same web layer, yieldable until the reply has arrived.
using System;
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

        public string url { get; private set; }

        public override bool keepWaiting
        {
            get { return !request.isDone; }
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

        public void Dispose()
        {
            request.Dispose();
        }
    }
}
