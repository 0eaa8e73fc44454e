// Stand-in for the Unity engine: textures as plain pixel arrays, RenderTexture, Material, Renderer, SpriteRenderer, Sprite, Camera (draws nothing), Animator, TextAsset.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>A texture is a plain pixel array (row 0 at the bottom, as in Unity).</summary>
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.format = format;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        private void Allocate(int w, int h)
        {
            base.width = Math.Max(0, w);
            base.height = Math.Max(0, h);
            pixels = new Color[base.width * base.height];
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        /// <summary>Reads from RenderTexture.active; nothing is ever rendered, so the area reads transparent.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, Color.clear);
                }
            }
        }

        /// <summary>
        /// Empty, whereas Unity's Apply uploads pixel changes to the GPU; here the array is the
        /// whole texture, so SetPixel changes are seen by GetPixels and EncodeToPNG without calling
        /// it.
        /// </summary>
        public void Apply()
        {
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>Accepts any bytes; for a PNG the size is read from its header and the pixels are left blank.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                Allocate(ReadInt(data, 16), ReadInt(data, 20));
            }
            // Always true, unlike Unity's LoadImage, which returns false for data it cannot decode
            // as an image.
            return true;
        }

        private static int ReadInt(byte[] d, int o)
        {
            return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        }

        /// <summary>A valid 8-bit RGBA PNG of the pixels.</summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw.WriteByte(ToByte(c.r));
                    raw.WriteByte(ToByte(c.g));
                    raw.WriteByte(ToByte(c.b));
                    raw.WriteByte(ToByte(c.a));
                }
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte ToByte(float v)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
        }

        private static void WriteInt(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24);
            d[o + 1] = (byte)(v >> 16);
            d[o + 2] = (byte)(v >> 8);
            d[o + 3] = (byte)v;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length);
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)(crc ^ 0xFFFFFFFFu));
            s.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte[] d, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                crc ^= d[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }

    /// <summary>A render target; cameras draw nothing into it.</summary>
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        private bool created;

        public static RenderTexture GetTemporary(int width, int height)
        {
            return new RenderTexture(width, height, 0);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                temp.Release();
            }
        }

        public void Release()
        {
            created = false;
        }
    }

    public class Material : Object
    {
        private readonly System.Collections.Generic.Dictionary<string, Texture> textures = new System.Collections.Generic.Dictionary<string, Texture>();

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            return s;
        }

        /// <summary>A blank placeholder sprite (art is not loaded).</summary>
        internal static Sprite Placeholder(string name)
        {
            Sprite s = Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            s.name = name;
            s.texture.name = name;
            return s;
        }
    }

    /// <summary>A camera draws nothing; ScreenToWorldPoint is the orthographic mapping around the camera's position.</summary>
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public float orthographicSize { get; set; } = 5f;

        public void Render()
        {
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2f * orthographicSize / Screen.height;
            Vector3 p = transform.position;
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unit, p.y + (position.y - Screen.height / 2f) * unit, p.z + position.z);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>The last state asked for by Play.</summary>
        public string currentState { get; private set; }

        public void Play(string stateName)
        {
            // Only records the name; no state machine runs, so nothing animates.
            currentState = stateName;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        internal TextAsset(byte[] bytes)
        {
            data = bytes ?? new byte[0];
        }

        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
