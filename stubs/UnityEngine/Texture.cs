// Stand-in for Unity's textures (engine not available here): RGBA pixel buffers, ReadPixels from RenderTexture.active, real PNG files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat
    {
        ARGB32 = 5,
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    /// <summary>Pixels as RGBA bytes, row 0 at the bottom as in Unity.</summary>
    public class Texture : Object
    {
        internal byte[] pixels;

        public FilterMode filterMode = FilterMode.Bilinear;
        public int width { get; private set; }
        public int height { get; private set; }

        internal void Resize(int newWidth, int newHeight)
        {
            width = Math.Max(newWidth, 0);
            height = Math.Max(newHeight, 0);
            pixels = new byte[width * height * 4];
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The format and mip flag are ignored in this stub, which always keeps four RGBA bytes per
        /// pixel and no mipmaps; Unity allocates the texture in the format asked for.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>Copies the rectangle of RenderTexture.active (clipped to both textures) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            // With no active RenderTexture this stub logs an error and copies nothing, unlike
            // Unity, which then reads from the screen.
            if (from == null)
            {
                Debug.LogError("ReadPixels: no active RenderTexture");
                return;
            }
            int x0 = (int)source.x, y0 = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = x0 + x, sy = y0 + y, dx = destX + x, dy = destY + y;
                    if (sx >= 0 && sy >= 0 && sx < from.width && sy < from.height && dx >= 0 && dy >= 0 && dx < width && dy < height)
                    {
                        Buffer.BlockCopy(from.pixels, (sy * from.width + sx) * 4, pixels, (dy * width + dx) * 4, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Apply does nothing in this stub because ReadPixels and LoadImage write the pixel array
        /// directly; Unity's Apply uploads pending pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            return Png.Encode(this);
        }

        /// <summary>
        /// Only the PNG kinds Png.Decode handles load here, anything else gives false, while Unity
        /// also loads JPG files.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            return Png.Decode(data, this);
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// Each call allocates a new zero-filled texture and ReleaseTemporary keeps nothing in this
        /// stub, unlike Unity, which pools temporary render textures for reuse.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height)
        {
            RenderTexture texture = new RenderTexture();
            texture.Resize(width, height);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        internal void Clear(Color color)
        {
            byte[] rgba = { ToByte(color.r), ToByte(color.g), ToByte(color.b), ToByte(color.a) };
            for (int i = 0; i < pixels.Length; i += 4)
            {
                Buffer.BlockCopy(rgba, 0, pixels, i, 4);
            }
        }

        static byte ToByte(float channel)
        {
            return (byte)(Mathf.Clamp(channel, 0f, 1f) * 255f + 0.5f);
        }
    }

    /// <summary>8-bit PNG: writes RGBA; reads grey, grey+alpha, RGB and RGBA, non-interlaced, all five row filters.</summary>
    internal static class Png
    {
        static byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        public static byte[] Encode(Texture texture)
        {
            int w = texture.width, h = texture.height, stride = w * 4;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    z.Write(texture.pixels, y * stride, stride);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(signature);
            byte[] header = new byte[13];
            WriteInt(header, 0, w);
            WriteInt(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool Decode(byte[] data, Texture texture)
        {
            if (data == null || data.Length < 33 || !data.AsSpan(0, 8).SequenceEqual(signature))
            {
                return false;
            }
            int w = 0, h = 0, colorType = 0, pos = 8;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = ReadInt(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (type == "IHDR")
                {
                    w = ReadInt(data, body);
                    h = ReadInt(data, body + 4);
                    colorType = data[body + 9];
                    if (data[body + 8] != 8 || data[body + 12] != 0 || colorType == 3)
                    {
                        return false;
                    }
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, body, length);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = body + length + 4;
            }
            int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 4 ? 2 : 1;
            int stride = w * channels;
            byte[] raw = new byte[(stride + 1) * h];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                int read = 0, n;
                while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0)
                {
                    read += n;
                }
            }
            texture.Resize(w, h);
            byte[] previous = new byte[stride], line = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = previous[i], c = i >= channels ? previous[i - channels] : 0;
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    line[i] = (byte)(line[i] + add);
                }
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int s = x * channels, d = row + x * 4;
                    bool grey = channels < 3;
                    texture.pixels[d] = line[s];
                    texture.pixels[d + 1] = grey ? line[s] : line[s + 1];
                    texture.pixels[d + 2] = grey ? line[s] : line[s + 2];
                    texture.pixels[d + 3] = channels == 4 ? line[s + 3] : channels == 2 ? line[s + 1] : (byte)255;
                }
                (previous, line) = (line, previous);
            }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void WriteChunk(Stream stream, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteInt(head, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            stream.Write(head);
            stream.Write(body);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFFu;
            byte[] tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            stream.Write(tail);
        }

        static uint Crc(uint crc, byte[] bytes, int offset, int count)
        {
            if (crcTable == null)
            {
                crcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    crcTable[n] = c;
                }
            }
            for (int i = offset; i < offset + count; i++)
            {
                crc = crcTable[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }

        static void WriteInt(byte[] bytes, int offset, int value)
        {
            bytes[offset] = (byte)(value >> 24);
            bytes[offset + 1] = (byte)(value >> 16);
            bytes[offset + 2] = (byte)(value >> 8);
            bytes[offset + 3] = (byte)value;
        }

        static int ReadInt(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }
    }
}
