// Stand-in for Unity's textures, sprites, materials and shaders (UnityEngine): plain behaviour for running the plug-in outside the game; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, R16 = 9, DXT1 = 10, DXT5 = 12, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, BC7 = 25, R8 = 63 }
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }
    public class Texture2D : Texture
    {
        int w, h;
        Color[] px;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height, format, mipChain ? -1 : 1, linear) { }
        public Texture2D(int width, int height, TextureFormat format, int mipCount, bool linear) : this(width, height, format, mipCount, linear, false) { }
        public Texture2D(int width, int height, TextureFormat format, int mipCount, bool linear, bool createUninitialized)
        {
            this.format = format; mips = mipCount; Reinitialize(width, height);
        }
        int mips;
        public TextureFormat format { get; private set; }
        public int mipmapCount => mips > 0 ? mips : 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(w, h))));
        public override int width => w;
        public override int height => h;
        public bool isReadable => true;
        public bool Reinitialize(int width, int height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Texture size must not be negative.");
            w = width; h = height; px = new Color[w * h];
            return true;
        }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; mips = hasMipMap ? -1 : 1; return Reinitialize(width, height); }
        internal override void AfterClone() { base.AfterClone(); px = (Color[])px.Clone(); }
        internal Color[] Raw => px;
        public Color[] GetPixels() => (Color[])px.Clone();
        /// <summary>
        /// The mip level argument is ignored and the full-size pixels are always returned, unlike
        /// Unity, which returns the pixels of the requested mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) Array.Copy(px, (y + j) * w + x, r, j * blockWidth, blockWidth);
            return r;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors is null || colors.Length != px.Length) throw new ArgumentException("Array size must match the texture size.");
            Array.Copy(colors, px, px.Length);
        }
        /// <summary>
        /// The mip level argument is ignored and the full-size pixels are always overwritten,
        /// unlike Unity, which writes only the requested mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, px, (y + j) * w + x, blockWidth);
        }
        public Color32[] GetPixels32() { var r = new Color32[px.Length]; for (int i = 0; i < r.Length; i++) r[i] = px[i]; return r; }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels32(Color32[] colors)
        {
            if (colors is null || colors.Length != px.Length) throw new ArgumentException("Array size must match the texture size.");
            for (int i = 0; i < px.Length; i++) px[i] = colors[i];
        }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
            else { x = Math.Clamp(x, 0, w - 1); y = Math.Clamp(y, 0, h - 1); }
            return y * w + x;
        }
        public Color GetPixel(int x, int y) => px.Length == 0 ? Color.clear : px[Index(x, y)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = color; }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * w - 0.5f, fy = v * h - 0.5f;
            int x = Mathf.FloorToInt(fx), y = Mathf.FloorToInt(fy);
            float tx = fx - x, ty = fy - y;
            return Color.Lerp(Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx), Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx), ty);
        }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// All Apply overloads do nothing in this stub. No pixels are uploaded, and
        /// makeNoLongerReadable does not affect isReadable, which stays true. In Unity, that flag
        /// makes the pixels unreadable from script.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }
    public static class ImageConversion
    {
        static readonly byte[] Sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        static int BE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only PNG data is accepted, and only the width and height are read from its header.
            // The texture is resized, but its pixels stay at their default value. markNonReadable
            // is ignored. Unity decodes the pixels and also accepts JPG.
            if (data is null || data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Sig)) return false;
            tex.Reinitialize(BE(data, 16), BE(data, 20));
            return true;
        }
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // Only the PNG signature and a header carrying the width and height are written. No
            // pixel data is included, unlike Unity, which encodes the texture's pixels.
            var d = new byte[45];
            Sig.CopyTo(d, 0);
            byte[] ihdr = { 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }, iend = { 0, 0, 0, 0, (byte)'I', (byte)'E', (byte)'N', (byte)'D' };
            ihdr.CopyTo(d, 8); iend.CopyTo(d, 37);
            for (int i = 0; i < 4; i++) { d[16 + i] = (byte)(tex.width >> (24 - 8 * i)); d[20 + i] = (byte)(tex.height >> (24 - 8 * i)); }
            d[24] = 8; d[25] = 6;
            return d;
        }
    }
    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
    }
    public static class Graphics
    {
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is not Texture2D s || dst is not Texture2D d) throw new ArgumentException("CopyTexture needs two Texture2D.");
            if (s.width != d.width || s.height != d.height) throw new ArgumentException("CopyTexture called with mismatching texture sizes.");
            Array.Copy(s.Raw, d.Raw, s.Raw.Length);
        }
    }
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new();
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1; return id; } }
        /// <summary>
        /// A new shader is always returned, even for an unknown name, unlike Unity, which returns
        /// null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }
    public class Material : Object
    {
        Dictionary<int, Texture> textures = new();
        Dictionary<int, float> floats = new();
        Dictionary<int, Color> colors = new();
        static readonly int ColorId = Shader.PropertyToID("_Color"), MainTexId = Shader.PropertyToID("_MainTex");
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            textures = new(source.textures); floats = new(source.floats); colors = new(source.colors);
        }
        internal override void AfterClone() { base.AfterClone(); textures = new(textures); floats = new(floats); colors = new(colors); }
        public Shader shader { get; set; }
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }
        /// <summary>
        /// A property counts as present only after it has been set on this material. Unity instead
        /// checks the properties declared by the material's shader.
        /// </summary>
        public bool HasProperty(int id) => textures.ContainsKey(id) || floats.ContainsKey(id) || colors.ContainsKey(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public Texture GetTexture(int id) => textures.TryGetValue(id, out var t) ? t : null;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public void SetTexture(int id, Texture value) => textures[id] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : 0f;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetFloat(int id, float value) => floats[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public Color GetColor(int id) => colors.TryGetValue(id, out var c) ? c : Color.clear;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int id, Color value) => colors[id] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
    }
}
