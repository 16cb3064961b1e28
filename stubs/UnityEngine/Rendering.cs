// Stand-in for the Unity engine (UnityEngine): renderers, camera, canvas, textures and assets as plain data; not Unity's code.
using System;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        /// <summary>A unit square around the transform, scaled by lossyScale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth = 1f;
        public float endWidth = 1f;

        /// <summary>How many times Clear() was called (the stand-in draws no trail).</summary>
        public int ClearCount { get; private set; }

        public void Clear() => ClearCount++;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    /// <summary>Holds parameters only; no states are played.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void SetInteger(string name, int value) => parameters[name] = value;
        public int GetInteger(string name) => parameters.TryGetValue(name, out object v) && v is int i ? i : 0;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetTrigger(string name) => parameters[name] = true;
        public void ResetTrigger(string name) => parameters[name] = false;

        /// <summary>Returns to the default state: every parameter is cleared.</summary>
        public void Rebind() => parameters.Clear();
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public float orthographicSize = 5f;
        /// <summary>Width / height of the stand-in screen.</summary>
        public float aspect = 9f / 16f;
        public RenderTexture targetTexture;

        /// <summary>
        /// The body is empty, so nothing is drawn and the target texture is not changed, unlike
        /// Unity, where Render draws the camera's view into targetTexture or onto the screen.
        /// </summary>
        public void Render()
        {
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public string sortingLayerName = "Default";

        /// <summary>
        /// The body is empty, unlike Unity, where this call updates the layout and geometry of
        /// every canvas at once.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public class Sprite : Object
    {
        public Sprite(string name = "Sprite")
        {
            this.name = name;
        }
    }

    public class AudioClip : Object
    {
        public AudioClip(string name = "AudioClip")
        {
            this.name = name;
        }
    }

    public class RenderTexture : Object
    {
        /// <summary>
        /// Width, height and depth are ignored and nothing is allocated, unlike Unity, which
        /// creates a render target of that size.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
        }

        public static RenderTexture active { get; set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    /// <summary>A blank texture (a renderer is not rebuilt, so its pixels stay black).</summary>
    public class Texture2D : Object
    {
        /// <summary>
        /// Format and mipChain are ignored; only the size is kept, unlike Unity, which allocates
        /// pixel storage in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }

        /// <summary>
        /// Nothing is copied, unlike Unity, where this reads the given rectangle from the active
        /// render target into the texture at destX and destY.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>A valid PNG of width x height blank RGB pixels.</summary>
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            Chunk(png, "IHDR", header);
            var data = new MemoryStream();
            using (var z = new ZLibStream(data, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++)
                {
                    z.Write(row);
                }
            }
            Chunk(png, "IDAT", data.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void BigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            BigEndian(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                buf[4 + i] = (byte)type[i];
            }
            data.CopyTo(buf, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
                }
            }
            BigEndian(buf, 8 + data.Length, ~crc);
            s.Write(buf);
        }
    }

    public struct LayerMask
    {
        /// <summary>The layer index of the one layer the game names; -1 for any other.</summary>
        public static int NameToLayer(string layerName) => layerName == "Layer4" ? 12 : -1;
    }

    public enum KeyCode
    {
        None = 0,
        K = 107
    }
}
