// Stand-in for the Unity engine: textures and sprites keep their sizes and pixels and draw nothing.
// Texture2D holds its pixels in a Color32 array (row 0 at the bottom, as in the engine), writes real
// PNG files and reads 8-bit PNG files back.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        R8 = 63
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1
    }

    public enum SpritePackingMode
    {
        Tight = 0,
        Rectangle = 1
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public virtual TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public virtual int anisoLevel { get; set; } = 1;
        public virtual float mipMapBias { get; set; }
        /// <summary>
        /// Always 1 in this stub, since no mip levels are kept; in the engine a texture made with
        /// mipChain true reports its whole chain.
        /// </summary>
        public virtual int mipmapCount => 1;
        /// <summary>
        /// Always true here, even after Apply with makeNoLongerReadable true or LoadImage with
        /// markNonReadable true, either of which leaves the engine's texture unreadable.
        /// </summary>
        public virtual bool isReadable => true;
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        private static Texture2D _whiteTexture;
        private static Texture2D _blackTexture;

        public static Texture2D whiteTexture => _whiteTexture ??= Filled(new Color32(255, 255, 255, 255));
        public static Texture2D blackTexture => _blackTexture ??= Filled(new Color32(0, 0, 0, 255));

        private static Texture2D Filled(Color32 color)
        {
            var result = new Texture2D(4, 4);
            result.SetPixels32(new[] { color, color, color, color, color, color, color, color, color, color, color, color, color, color, color, color });
            return result;
        }

        private void Allocate(int newWidth, int newHeight)
        {
            width = Math.Max(0, newWidth);
            height = Math.Max(0, newHeight);
            _pixels = new Color32[width * height];
        }

        private int Index(int x, int y)
        {
            if (width == 0 || height == 0)
            {
                return -1;
            }

            x = Wrap(x, width);
            y = Wrap(y, height);
            return y * width + x;
        }

        private int Wrap(int value, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                return Math.Min(Math.Max(value, 0), size - 1);
            }

            // MirrorOnce keeps mirroring here as Mirror does, while the engine mirrors once around
            // zero and then clamps.
            if (wrapMode == TextureWrapMode.Mirror || wrapMode == TextureWrapMode.MirrorOnce)
            {
                var period = size * 2;
                var m = ((value % period) + period) % period;
                return m < size ? m : period - 1 - m;
            }

            return ((value % size) + size) % size;
        }

        public Color GetPixel(int x, int y)
        {
            var index = Index(x, y);
            return index < 0 ? Color.clear : (Color)_pixels[index];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (width == 0 || height == 0)
            {
                return Color.clear;
            }

            var x = u * width - 0.5f;
            var y = v * height - 0.5f;
            var x0 = (int)Math.Floor(x);
            var y0 = (int)Math.Floor(y);
            var fx = x - x0;
            var fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return;
            }

            _pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => GetPixels(0, 0, width, height);

        /// <summary>
        /// The miplevel is ignored and the full-size pixels come back, where the engine returns the
        /// smaller image of that level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[Math.Max(0, blockWidth) * Math.Max(0, blockHeight)];
            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }

            return result;
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        /// <summary>
        /// The miplevel is ignored here as well, as it is in the SetPixels and SetPixels32
        /// overloads below.
        /// </summary>
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, width, height, colors);

        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }

            for (var j = 0; j < blockHeight; j++)
            {
                for (var i = 0; i < blockWidth; i++)
                {
                    SetPixel(x + i, y + j, colors[j * blockWidth + i]);
                }
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < _pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }

            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// All three Apply overloads do nothing, because reads come straight from the pixel array;
        /// makeNoLongerReadable is ignored, unlike the engine, where later reads then fail.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        /// <summary>Resizes the texture; the pixels are cleared, as the engine leaves them undefined.</summary>
        public bool Resize(int newWidth, int newHeight)
        {
            Allocate(newWidth, newHeight);
            return true;
        }

        public bool Resize(int newWidth, int newHeight, TextureFormat newFormat, bool hasMipMap)
        {
            format = newFormat;
            return Resize(newWidth, newHeight);
        }

        public bool Reinitialize(int newWidth, int newHeight) => Resize(newWidth, newHeight);

        /// <summary>Copies pixels from the active RenderTexture (which holds only what was written to it) into this texture.</summary>
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, false);

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var active = RenderTexture.active;
            for (var j = 0; j < (int)source.height; j++)
            {
                for (var i = 0; i < (int)source.width; i++)
                {
                    // With no active RenderTexture this stub writes opaque black, where the engine
                    // reads from the screen.
                    var color = active != null ? active.ReadPixel((int)source.x + i, (int)source.y + j) : new Color32(0, 0, 0, 255);
                    SetPixel(destX + i, destY + j, color);
                }
            }
        }

        /// <summary>Fills the pixels from raw data laid out in this texture's format (8-bit formats only).</summary>
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            var size = BytesPerPixel(format);
            if (data.Length < _pixels.Length * size)
            {
                throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            }

            for (var i = 0; i < _pixels.Length; i++)
            {
                var o = i * size;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        _pixels[i] = new Color32(255, 255, 255, data[o]);
                        break;
                    case TextureFormat.R8:
                        _pixels[i] = new Color32(data[o], 0, 0, 255);
                        break;
                    case TextureFormat.RGB24:
                        _pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        _pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                        break;
                    case TextureFormat.BGRA32:
                        _pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                        break;
                    // Every other format, such as RGB565 or RGBAFloat, is read here as four bytes
                    // of R, G, B, A per pixel, whatever its layout in the engine.
                    default:
                        _pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }

        public byte[] GetRawTextureData()
        {
            var size = BytesPerPixel(format);
            var result = new byte[_pixels.Length * size];
            for (var i = 0; i < _pixels.Length; i++)
            {
                var p = _pixels[i];
                var o = i * size;
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        result[o] = p.a;
                        break;
                    case TextureFormat.R8:
                        result[o] = p.r;
                        break;
                    case TextureFormat.RGB24:
                        result[o] = p.r; result[o + 1] = p.g; result[o + 2] = p.b;
                        break;
                    case TextureFormat.ARGB32:
                        result[o] = p.a; result[o + 1] = p.r; result[o + 2] = p.g; result[o + 3] = p.b;
                        break;
                    case TextureFormat.BGRA32:
                        result[o] = p.b; result[o + 1] = p.g; result[o + 2] = p.r; result[o + 3] = p.a;
                        break;
                    default:
                        result[o] = p.r; result[o + 1] = p.g; result[o + 2] = p.b; result[o + 3] = p.a;
                        break;
                }
            }

            return result;
        }

        private static int BytesPerPixel(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.R8:
                    return 1;
                case TextureFormat.RGB24:
                    return 3;
                // Four is returned for every other format, so raw data lengths differ from the
                // engine's for formats such as RGB565 (two bytes a pixel) or RGBAFloat (sixteen).
                default:
                    return 4;
            }
        }

        /// <summary>An 8-bit RGBA PNG of the pixels (top row first, as PNG stores them).</summary>
        public byte[] EncodeToPNG() => Png.Encode(width, height, _pixels);

        /// <summary>Reads a PNG: takes its size and pixels. Other data leaves the texture as it was and returns false.</summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored, so the texture stays readable.
            if (!Png.TryDecode(data, out var w, out var h, out var pixels))
            {
                return false;
            }

            width = w;
            height = h;
            _pixels = pixels ?? new Color32[w * h];
            if (format != TextureFormat.RGBA32 && format != TextureFormat.ARGB32 && format != TextureFormat.BGRA32)
            {
                format = TextureFormat.RGBA32;
            }

            return true;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();

        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
    }

    // PNG writing and reading (zlib streams through System.IO.Compression).
    internal static class Png
    {
        private static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        private static uint[] _crcTable;

        /// <summary>
        /// The output is always an 8-bit RGBA PNG, whatever the texture's format, while the engine
        /// writes no alpha channel for an RGB24 texture.
        /// </summary>
        public static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new byte[(width * 4 + 1) * height];
            var o = 0;
            for (var y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (var x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    raw[o++] = p.r;
                    raw[o++] = p.g;
                    raw[o++] = p.b;
                    raw[o++] = p.a;
                }
            }

            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }

                compressed = buffer.ToArray();
            }

            using var output = new MemoryStream();
            output.Write(Signature, 0, Signature.Length);
            var header = new byte[13];
            WriteUInt(header, 0, (uint)width);
            WriteUInt(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(output, "IHDR", header);
            WriteChunk(output, "IDAT", compressed);
            WriteChunk(output, "IEND", new byte[0]);
            return output.ToArray();
        }

        public static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data == null || data.Length < 33)
            {
                return false;
            }

            for (var i = 0; i < Signature.Length; i++)
            {
                if (data[i] != Signature[i])
                {
                    return false;
                }
            }

            width = (int)ReadUInt(data, 16);
            height = (int)ReadUInt(data, 20);
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            try
            {
                pixels = DecodePixels(data, width, height);
            }
            catch (Exception)
            {
                // A PNG this reader does not handle keeps its size, with clear pixels.
                pixels = null;
            }

            return true;
        }

        private static Color32[] DecodePixels(byte[] data, int width, int height)
        {
            int bitDepth = data[24], colorType = data[25], interlace = data[28];
            // 16-bit and interlaced PNGs, which the engine decodes, stop here and load with their
            // size but all pixels clear.
            if (bitDepth != 8 || interlace != 0)
            {
                return null;
            }

            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }

            var idat = new MemoryStream();
            byte[] palette = null;
            byte[] transparency = null;
            var offset = 8;
            while (offset + 8 <= data.Length)
            {
                var length = (int)ReadUInt(data, offset);
                var type = System.Text.Encoding.ASCII.GetString(data, offset + 4, 4);
                var start = offset + 8;
                if (start + length > data.Length)
                {
                    break;
                }

                if (type == "IDAT")
                {
                    idat.Write(data, start, length);
                }
                else if (type == "PLTE")
                {
                    palette = new byte[length];
                    Array.Copy(data, start, palette, 0, length);
                }
                else if (type == "tRNS")
                {
                    transparency = new byte[length];
                    Array.Copy(data, start, transparency, 0, length);
                }
                else if (type == "IEND")
                {
                    break;
                }

                offset = start + length + 4;
            }

            var stride = width * channels;
            var raw = new byte[(stride + 1) * height];
            idat.Position = 0;
            using (var zlib = new ZLibStream(idat, CompressionMode.Decompress))
            {
                var read = 0;
                while (read < raw.Length)
                {
                    var n = zlib.Read(raw, read, raw.Length - read);
                    if (n <= 0)
                    {
                        break;
                    }

                    read += n;
                }
            }

            var current = new byte[stride];
            var previous = new byte[stride];
            var pixels = new Color32[width * height];
            for (var row = 0; row < height; row++)
            {
                var filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, current, 0, stride);
                Unfilter(filter, current, previous, channels);
                var y = height - 1 - row;
                for (var x = 0; x < width; x++)
                {
                    var o = x * channels;
                    Color32 color;
                    switch (colorType)
                    {
                        case 0:
                            color = new Color32(current[o], current[o], current[o], 255);
                            break;
                        case 2:
                            color = new Color32(current[o], current[o + 1], current[o + 2], 255);
                            break;
                        case 3:
                            var index = current[o];
                            color = palette != null && index * 3 + 2 < palette.Length
                                ? new Color32(palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2],
                                    transparency != null && index < transparency.Length ? transparency[index] : (byte)255)
                                : new Color32(0, 0, 0, 255);
                            break;
                        case 4:
                            color = new Color32(current[o], current[o], current[o], current[o + 1]);
                            break;
                        default:
                            color = new Color32(current[o], current[o + 1], current[o + 2], current[o + 3]);
                            break;
                    }

                    pixels[y * width + x] = color;
                }

                var swap = previous;
                previous = current;
                current = swap;
            }

            return pixels;
        }

        private static void Unfilter(byte filter, byte[] line, byte[] previous, int bpp)
        {
            for (var i = 0; i < line.Length; i++)
            {
                int a = i >= bpp ? line[i - bpp] : 0;
                int b = previous[i];
                int c = i >= bpp ? previous[i - bpp] : 0;
                switch (filter)
                {
                    case 1: line[i] = (byte)(line[i] + a); break;
                    case 2: line[i] = (byte)(line[i] + b); break;
                    case 3: line[i] = (byte)(line[i] + ((a + b) >> 1)); break;
                    case 4:
                        var p = a + b - c;
                        int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        line[i] = (byte)(line[i] + (pa <= pb && pa <= pc ? a : pb <= pc ? b : c));
                        break;
                }
            }
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            var length = new byte[4];
            WriteUInt(length, 0, (uint)body.Length);
            output.Write(length, 0, 4);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(body, 0, body.Length);
            var crc = Crc(Crc(0xFFFFFFFFu, typeBytes), body) ^ 0xFFFFFFFFu;
            var crcBytes = new byte[4];
            WriteUInt(crcBytes, 0, crc);
            output.Write(crcBytes, 0, 4);
        }

        private static uint Crc(uint crc, byte[] bytes)
        {
            if (_crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }

                    table[n] = c;
                }

                _crcTable = table;
            }

            foreach (var b in bytes)
            {
                crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            return crc;
        }

        private static void WriteUInt(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint ReadUInt(byte[] buffer, int offset)
        {
            return ((uint)buffer[offset] << 24) | ((uint)buffer[offset + 1] << 16) | ((uint)buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }

    public class RenderTexture : Texture
    {
        private Color32[] _pixels;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            _pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth)
        {
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;

        /// <summary>
        /// IsCreated and Create always return true here; in the engine a newly constructed render
        /// texture reports false from IsCreated until Create runs or it is first used.
        /// </summary>
        public bool IsCreated() => true;

        public bool Create() => true;

        /// <summary>
        /// Release does nothing here, so the pixels copied in stay readable afterwards.
        /// </summary>
        public void Release()
        {
        }

        public void DiscardContents()
        {
        }

        /// <summary>
        /// Every call makes a new texture and ReleaseTemporary does nothing, unlike the engine,
        /// which keeps a pool and can hand back a released texture of matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        // Nothing renders into it: a render texture holds what Graphics.Blit copied in, else clear pixels.
        internal Color32 ReadPixel(int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height && _pixels.Length == width * height ? _pixels[y * width + x] : new Color32(0, 0, 0, 0);
        }

        internal void CopyFrom(Texture source)
        {
            // A source of another size, or one that is not a Texture2D, leaves the pixels as they
            // were, while the engine's Blit scales the source to fit.
            if (source is Texture2D texture && texture.width == width && texture.height == height)
            {
                _pixels = texture.GetPixels32();
            }
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        RGB565 = 4,
        Default = 7,
        R8 = 16
    }

    public class Sprite : Object
    {
        private readonly List<Vector2[]> _physicsShapes = new List<Vector2[]>();

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 textureRectOffset => Vector2.zero;

        /// <summary>The pivot in pixels from the rect's lower left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;

        public Bounds bounds
        {
            get
            {
                var size = new Vector2(rect.width, rect.height) / pixelsPerUnit;
                var center = (new Vector2(rect.width, rect.height) * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0.2f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) =>
            Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);

        /// <summary>pivot is relative to the rect (0..1), as in the engine.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null)
            {
                return null;
            }

            var sprite = new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f,
                border = border,
                name = texture.name
            };
            sprite.AddOutlineShape();
            return sprite;
        }

        // The default physics shape is the sprite's rectangle, in units around the pivot.
        private void AddOutlineShape()
        {
            var b = bounds;
            var min = b.min;
            var max = b.max;
            _physicsShapes.Add(new[]
            {
                new Vector2(min.x, min.y), new Vector2(min.x, max.y), new Vector2(max.x, max.y), new Vector2(max.x, min.y)
            });
        }

        public int GetPhysicsShapeCount() => _physicsShapes.Count;

        public int GetPhysicsShapePointCount(int shapeIdx) => _physicsShapes[shapeIdx].Length;

        public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
        {
            if (shapeIdx < 0 || shapeIdx >= _physicsShapes.Count)
            {
                throw new IndexOutOfRangeException("Index(" + shapeIdx + ") is out of bounds(0 - " + (_physicsShapes.Count - 1) + ")");
            }

            physicsShape.Clear();
            physicsShape.AddRange(_physicsShapes[shapeIdx]);
            return physicsShape.Count;
        }

        public void OverridePhysicsShape(IList<Vector2[]> physicsShapes)
        {
            _physicsShapes.Clear();
            foreach (var shape in physicsShapes)
            {
                _physicsShapes.Add((Vector2[])shape.Clone());
            }
        }

        /// <summary>
        /// Always the four corners of the rect, whatever meshType was given, while the engine's
        /// Tight mesh follows the sprite's opaque pixels.
        /// </summary>
        public Vector2[] vertices
        {
            get
            {
                var b = bounds;
                return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.min.x, b.max.y), new Vector2(b.max.x, b.max.y), new Vector2(b.max.x, b.min.y) };
            }
        }

        /// <summary>
        /// Always the corners of the whole texture, even when rect covers only part of it; the
        /// engine's uv span just the sprite's rect.
        /// </summary>
        public Vector2[] uv => new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };

        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };
    }
}
