// Stand-in for the Unity engine's art, text and audio assets (Texture, Texture2D, Sprite, Material,
// Shader, Font, TextAsset, AudioClip, Color32) and JsonUtility: blank placeholders holding their sizes.
using System;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
    }

    public class Texture : Object
    {
        internal int w = 64, h = 64;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        public Texture2D(int width, int height) { w = width; h = height; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { format = textureFormat; }
        internal Texture2D() { }

        /// <summary>
        /// Each call makes a new 4x4 texture whose pixels read as transparent black, unlike Unity,
        /// which returns one shared white texture.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4) { name = "white" };
        public static Texture2D blackTexture => new Texture2D(4, 4) { name = "black" };

        Color32[] Pixels => _pixels ??= new Color32[Math.Max(0, w * h)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) Pixels[y * w + x] = color; }
        /// <summary>
        /// A point outside the texture gives transparent black, unlike Unity, which clamps or
        /// repeats the coordinates according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => x >= 0 && y >= 0 && x < w && y < h ? Pixels[y * w + x] : new Color(0, 0, 0, 0);
        public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < Pixels.Length; i++) Pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < Pixels.Length; i++) Pixels[i] = colors[i]; }
        public Color[] GetPixels() => Array.ConvertAll(Pixels, c => (Color)c);
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { w = width; h = height; _pixels = null; return true; }

        /// <summary>Reads the size of PNG or JPEG data; other data makes the engine's 8x8 error image.</summary>
        public bool LoadImage(byte[] data)
        {
            // After this reset the pixels read as transparent black, unlike Unity, which decodes
            // the image into them.
            _pixels = null;
            if (ImageSize(data, out w, out h)) return true;
            w = h = 8;
            return false;
        }
        public bool LoadImage(byte[] data, bool markNonReadable) => LoadImage(data);
        /// <summary>
        /// Always empty here, unlike Unity, which returns PNG-encoded bytes.
        /// </summary>
        public byte[] EncodeToPNG() => new byte[0];

        internal static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return width > 0 && height > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) return false;
                    int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = d[i + 5] << 8 | d[i + 6];
                        width = d[i + 7] << 8 | d[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        internal RenderTexture() { }
    }

    public sealed class Sprite : Object
    {
        Vector2 _pivotNormalized = new Vector2(0.5f, 0.5f);
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom left corner.</summary>
        public Vector2 pivot => new Vector2(_pivotNormalized.x * rect.width, _pivotNormalized.y * rect.height);

        internal Sprite() { texture = new Texture2D(); rect = new Rect(0, 0, texture.width, texture.height); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, _pivotNormalized = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        { var s = Create(texture, rect, pivot, pixelsPerUnit); s.border = border; return s; }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Never null here, unlike Unity, which returns null for a shader it can't find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        readonly System.Collections.Generic.Dictionary<string, object> _props = new System.Collections.Generic.Dictionary<string, object>();
        public Shader shader { get; set; }
        /// <summary>
        /// mainTexture and color are kept apart from the named properties, so
        /// SetTexture("_MainTex", t) does not change mainTexture here, unlike Unity, where they are
        /// those properties.
        /// </summary>
        public Texture mainTexture { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 3000;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name; shader = source.shader; mainTexture = source.mainTexture; color = source.color; renderQueue = source.renderQueue;
            foreach (var kv in source._props) _props[kv.Key] = kv.Value;
        }
        internal Material() { }
        public void SetFloat(string name, float value) => _props[name] = value;
        /// <summary>
        /// A value stored with SetInt reads back as 0 here, unlike Unity, where SetInt stores a
        /// float that GetFloat returns.
        /// </summary>
        public float GetFloat(string name) => _props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetInt(string name, int value) => _props[name] = value;
        public int GetInt(string name) => _props.TryGetValue(name, out var v) && v is int i ? i : 0;
        public void SetColor(string name, Color value) => _props[name] = value;
        public Color GetColor(string name) => _props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public Texture GetTexture(string name) => _props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetVector(string name, Vector4 value) => _props[name] = value;
        /// <summary>
        /// Always true here, unlike Unity, which checks the shader.
        /// </summary>
        public bool HasProperty(string name) => true;
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public bool dynamic => true;
    }

    public class TextAsset : Object
    {
        byte[] _bytes = new byte[0];
        public TextAsset() { }
        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }
        public string text => Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object
    {
        /// <summary>Seconds; a blank placeholder lasts one second unless a data file says otherwise.</summary>
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public int samples => (int)(length * frequency);
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        internal AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
    }

    /// <summary>JSON of public and [SerializeField] fields, done with Newtonsoft.Json.</summary>
    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft's rules apply here, so public properties are written too and private
        /// [SerializeField] fields are not, unlike Unity's JsonUtility, which handles fields only.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite);
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None);
    }
}
