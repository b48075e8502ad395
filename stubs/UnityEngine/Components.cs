// Stand-in for the Unity engine: colliders and the ray test, renderers, text, cameras, textures and audio. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // Distance along the ray to the box, in the object's local space with its rotation and scale.
        internal float Hit(Vector3 origin, Vector3 direction)
        {
            Vector3 o = transform.InverseTransformPoint(origin) - center, d = transform.InverseTransformVector(direction);
            float enter = 0, exit = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-9)
                {
                    if (Math.Abs(os[i]) > hs[i]) return -1;
                    continue;
                }
                float a = (-hs[i] - os[i]) / ds[i], b = (hs[i] - os[i]) / ds[i];
                enter = Math.Max(enter, Math.Min(a, b));
                exit = Math.Min(exit, Math.Max(a, b));
            }
            return enter <= exit ? enter : -1;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Only BoxColliders are tested, and one that contains the origin is hit at distance 0.
        /// Unity tests every collider type and does not report colliders the ray starts inside.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = -5)
        {
            hitInfo = default(RaycastHit);
            direction = direction.normalized;
            float best = maxDistance;
            foreach (BoxCollider c in Engine.components.OfType<BoxCollider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = c.Hit(origin, direction);
                if (t < 0 || t > best) continue;
                best = t;
                hitInfo = new RaycastHit { collider = c, distance = t, point = origin + direction * t };
            }
            return hitInfo.collider != null;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material materialValue;
        MaterialPropertyBlock block = new MaterialPropertyBlock();

        // Each renderer gets its own copy of the material the first time it asks, as the engine does.
        public Material material
        {
            get
            {
                if (materialValue == null || materialValue.owner != this)
                    materialValue = materialValue == null ? new Material() : new Material(materialValue);
                materialValue.owner = this;
                return materialValue;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.CopyFrom(block); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { block = new MaterialPropertyBlock(); block.CopyFrom(properties); }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        internal Renderer owner;
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;

        internal Material() { }
        public Material(Material source)
        {
            textures = new Dictionary<string, Texture>(source.textures);
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) { return textures.TryGetValue(name, out Texture t) ? t : null; }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var v in other.values) values[v.Key] = v.Value;
        }

        public void SetTexture(string name, Texture value) { values[name] = value; }
        public void SetFloat(string name, float value) { values[name] = value; }
        public Texture GetTexture(string name) { return values.TryGetValue(name, out object v) ? v as Texture : null; }
        public float GetFloat(string name) { return values.TryGetValue(name, out object v) ? (float)v : 0; }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh = new Mesh();
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

        /// <summary>
        /// This returns the first live camera with no tag check, while Unity's main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return allCameras.FirstOrDefault(); } }
        public static Camera[] allCameras { get { return Engine.components.OfType<Camera>().Where(c => c.live).ToArray(); } }

        // Nothing is drawn: the target keeps what it held.
        public void Render() { }

        /// <summary>
        /// The position is ignored and the ray always starts at the camera along its forward,
        /// whereas Unity casts through the given screen point.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position, transform.forward); }
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        RGBAFloat = 20,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class Texture2D : Texture
    {
        byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mip chain are ignored and each pixel always takes four bytes, whereas
        /// Unity sizes pixel data by format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[width * height * 4];
        }

        // Copies the active render texture's pixels; as nothing is drawn there, they read as clear.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height && destY + y < height; y++)
                Array.Clear(pixels, ((destY + y) * width + destX) * 4, Math.Min((int)source.width, width - destX) * 4);
        }

        public void Apply() { }

        // The image is not decoded, as nothing is drawn.
        public bool LoadImage(byte[] data)
        {
            // Width and height stay as they were constructed, unlike Unity, which resizes the
            // texture to the loaded image.
            return data != null && data.Length > 0;
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                raw.Write(pixels, y * width * 4, width * 4);
            }
            var zipped = new MemoryStream();
            using (var z = new ZLibStream(zipped, CompressionLevel.Fastest, true)) raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new MemoryStream();
            header.Write(BigEndian(width)); header.Write(BigEndian(height));
            header.Write(new byte[] { 8, 6, 0, 0, 0 });
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", zipped.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian(data.Length));
            png.Write(body);
            png.Write(BigEndian((int)~crc));
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are dropped and only the texture is kept, while Unity's sprite keeps
        /// both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture }; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    // Plays nothing aloud: time runs on with the frames while playing and stops at the clip's length.
    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        public float maxDistance = 500;
        public float time;
        public bool isPlaying { get; private set; }

        public AudioClip clip
        {
            get { return clipValue; }
            set { clipValue = value; Stop(); }
        }

        public void Play()
        {
            if (clipValue == null) return;
            if (time >= clipValue.length) time = 0;
            isPlaying = true;
        }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; time = 0; }

        void Update()
        {
            if (!isPlaying) return;
            time = Math.Min(time + Time.deltaTime, clipValue.length);
            if (time >= clipValue.length) isPlaying = false;
        }
    }

    public class Animator : Behaviour { }
}
