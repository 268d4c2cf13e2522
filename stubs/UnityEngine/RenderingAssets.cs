// Stand-in for UnityEngine's rendering assets (Shader, Material, textures, Mesh, compute, clips); no GPU: values are only kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum RenderTextureFormat { ARGBHalf = 2, Default = 7, ARGB64 = 21 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        /// <summary>
        /// Ids are numbered from 1 in the order names are first asked for, so they need not equal
        /// the ids Unity gives the same names.
        /// </summary>
        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
        /// <summary>
        /// Find returns a new Shader for any name, while Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals[PropertyToID(name)] = (Vector4[])values.Clone();
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        public Shader shader { get; set; }

        public Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            props = new Dictionary<int, object>(source.props);
        }

        T Get<T>(int id, T def) => props.TryGetValue(id, out var v) && v is T t ? t : def;
        static int Id(string n) => Shader.PropertyToID(n);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>(Id("_MainTex"), null); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float v) => props[Id(name)] = v;
        public void SetFloat(int id, float v) => props[id] = v;
        public float GetFloat(string name) => Get(Id(name), 0f);
        public void SetInt(string name, int v) => props[Id(name)] = (float)v;
        // An unset colour reads white, as a shader's usual default.
        public void SetColor(string name, Color v) => props[Id(name)] = v;
        public void SetColor(int id, Color v) => props[id] = v;
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int id) => props.TryGetValue(id, out var v) ? (v is Color c ? c : v is Vector4 w ? (Color)w : Color.white) : Color.white;
        public void SetVector(string name, Vector4 v) => props[Id(name)] = v;
        public void SetVector(int id, Vector4 v) => props[id] = v;
        public void SetTexture(string name, Texture t) => props[Id(name)] = t;
        public void SetTexture(int id, Texture t) => props[id] = t;
        public void SetBuffer(string name, ComputeBuffer b) => props[Id(name)] = b;
        public void SetVectorArray(string name, Vector4[] v) => props[Id(name)] = (Vector4[])v.Clone();
        public void SetFloatArray(string name, float[] v) => props[Id(name)] = (float[])v.Clone();
        /// <summary>
        /// SetPass always reports true, while Unity returns false when the pass cannot be set.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public class Texture : Object
    {
        internal int _width, _height;
        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; }

        public Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _width = Math.Max(1, width); _height = Math.Max(1, height); this.format = format;
        }

        Color32[] Pixels => pixels ??= new Color32[_width * _height];

        public void SetPixels(Color[] colors)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i];
        }

        // Nothing is ever rendered, so the region read from the screen is opaque black.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var p = Pixels;
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(_height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(_width, destX + w); x++)
                    p[y * _width + x] = new Color32(0, 0, 0, 255);
        }

        /// <summary>
        /// Apply does nothing here, while Unity uploads the pixels to the GPU at this point; in
        /// this stub SetPixels already changes what EncodeToPNG reads.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // A real PNG of the texture's pixels (row 0 of a texture is the bottom one, PNG starts at the top).
        public byte[] EncodeToPNG()
        {
            bool rgb = format == TextureFormat.RGB24 || format == TextureFormat.RGB565;
            int ch = rgb ? 3 : 4, w = _width, h = _height;
            var p = Pixels;
            var raw = new byte[(w * ch + 1) * h];
            int k = 0;
            for (int y = h - 1; y >= 0; y--)
            {
                raw[k++] = 0;
                for (int x = 0; x < w; x++)
                {
                    var c = p[y * w + x];
                    raw[k++] = c.r; raw[k++] = c.g; raw[k++] = c.b;
                    if (!rgb) raw[k++] = c.a;
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = (byte)(rgb ? 2 : 6);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void BE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static uint[] crcTable;
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BE(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(data, 0, data.Length);
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int j = 0; j < 8; j++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    crcTable[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8; i++) crc = crcTable[(crc ^ head[i]) & 0xFF] ^ (crc >> 8);
            foreach (var b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            var tail = new byte[4];
            BE(tail, 0, crc ^ 0xFFFFFFFFu);
            s.Write(tail, 0, 4);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }

        public RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            _width = width; _height = height; this.format = format;
        }

        public bool Create() => true;
        public void Release() { }

        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, while Unity hands out
        /// textures from a pool and takes them back on release.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object { }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Vector4[] _tangents = new Vector4[0];
        int[] _triangles = new int[0];
        // As Unity: the getters hand out copies.
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Vector4[] tangents { get => (Vector4[])_tangents.Clone(); set => _tangents = (Vector4[])(value ?? new Vector4[0]).Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])(value ?? new int[0]).Clone(); }
        public int vertexCount => _vertices.Length;
        public void UploadMeshData(bool markNoLongerReadable) { }
    }

    public class ComputeShader : Object
    {
        readonly List<string> kernels = new List<string>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// Any name gets an index, in the order it is first asked for, while Unity reports an error
        /// for a kernel the shader does not have.
        /// </summary>
        public int FindKernel(string name)
        {
            int i = kernels.IndexOf(name);
            if (i < 0) { kernels.Add(name); i = kernels.Count - 1; }
            return i;
        }
        public void SetFloat(string name, float v) => values[name] = v;
        public void SetInt(string name, int v) => values[name] = v;
        public void SetVector(string name, Vector4 v) => values[name] = v;
        public void SetBuffer(int kernel, string name, ComputeBuffer b) => values[kernel + "/" + name] = b;
        public void SetTexture(int kernel, string name, Texture t) => values[kernel + "/" + name] = t;
        public void Dispatch(int kernel, int x, int y, int z) { }
    }

    public class ComputeBuffer
    {
        Array data;
        public int count { get; }
        public ComputeBuffer(int count, int stride) { this.count = count; }
        public void SetData(Array values) => data = (Array)values.Clone();
        /// <summary>
        /// Dispatch runs nothing, so GetData gives back only what SetData stored, and only into an
        /// array of the same type, while Unity reads the buffer from the GPU.
        /// </summary>
        public void GetData(Array values)
        {
            if (data != null && data.GetType() == values.GetType()) Array.Copy(data, values, Math.Min(data.Length, values.Length));
        }
        public void Release() => data = null;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        // The GameObjects (paths below the animator) the clip turns on or off: its IsActive curves.
        public (string path, bool active)[] activeKeys { get; set; } = new (string, bool)[0];
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
