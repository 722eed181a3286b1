// Stand-in for the game engine's ImageConversion: a texture encodes to a PNG file (8-bit RGBA) and LoadImage reads
// PNG files (grey, grey+alpha, RGB, RGBA and palette images, not interlaced) into a texture, resizing it. Other
// image formats are not read here: LoadImage answers false for them and leaves the texture as it was.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        static readonly byte[] Signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            Color[] pixels = tex.Pixels;
            int width = tex.width, height = tex.height;
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                    raw.WriteByte(tex.format == TextureFormat.RGB24 ? (byte)255 : c.a);
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Fastest, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(Signature);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null) return false;
            try
            {
                return DecodePng(tex, data);
            }
            catch (Exception e) when (e is InvalidDataException || e is IndexOutOfRangeException || e is ArgumentException || e is EndOfStreamException)
            {
                return false;
            }
        }

        static bool DecodePng(Texture2D tex, byte[] data)
        {
            if (data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            int width = 0, height = 0, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, paletteAlpha = null;
            var idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = (int)ReadBigEndian(data, pos);
                string type = Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                switch (type)
                {
                    case "IHDR":
                        width = (int)ReadBigEndian(data, body);
                        height = (int)ReadBigEndian(data, body + 4);
                        bitDepth = data[body + 8];
                        colorType = data[body + 9];
                        interlace = data[body + 12];
                        break;
                    case "PLTE": palette = data.AsSpan(body, length).ToArray(); break;
                    case "tRNS": paletteAlpha = data.AsSpan(body, length).ToArray(); break;
                    case "IDAT": idat.Write(data, body, length); break;
                }
                if (type == "IEND") break;
                pos = body + length + 4;
            }
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (width <= 0 || height <= 0 || channels == 0 || interlace != 0) return false;
            if (bitDepth != 8 && bitDepth != 16 && !((colorType == 0 || colorType == 3) && bitDepth < 8)) return false;
            if (colorType == 3 && palette == null) return false;

            int bitsPerPixel = channels * bitDepth;
            int stride = (width * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            var raw = new byte[stride * height];
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                var rows = new MemoryStream();
                z.CopyTo(rows);
                byte[] all = rows.ToArray();
                if (all.Length < (stride + 1) * height) return false;
                for (int y = 0; y < height; y++)
                {
                    byte filter = all[y * (stride + 1)];
                    int src = y * (stride + 1) + 1, dst = y * stride;
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? raw[dst + i - bpp] : 0;
                        int b = y > 0 ? raw[dst - stride + i] : 0;
                        int c = i >= bpp && y > 0 ? raw[dst - stride + i - bpp] : 0;
                        int x = all[src + i];
                        raw[dst + i] = (byte)(filter switch
                        {
                            0 => x,
                            1 => x + a,
                            2 => x + b,
                            3 => x + (a + b) / 2,
                            4 => x + Paeth(a, b, c),
                            _ => throw new InvalidDataException("PNG filter"),
                        });
                    }
                }
            }

            var pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int row = y * stride;
                for (int x = 0; x < width; x++)
                {
                    Color32 p;
                    if (bitDepth < 8)
                    {
                        int bit = x * bitDepth;
                        int v = (raw[row + bit / 8] >> (8 - bitDepth - bit % 8)) & ((1 << bitDepth) - 1);
                        p = colorType == 3 ? PaletteColor(palette, paletteAlpha, v) : Grey((byte)(v * 255 / ((1 << bitDepth) - 1)), 255);
                    }
                    else
                    {
                        int step = bitDepth / 8, at = row + x * channels * step;
                        byte S(int channel) => raw[at + channel * step];
                        p = colorType switch
                        {
                            0 => Grey(S(0), 255),
                            2 => new Color32(S(0), S(1), S(2), 255),
                            3 => PaletteColor(palette, paletteAlpha, S(0)),
                            4 => Grey(S(0), S(1)),
                            _ => new Color32(S(0), S(1), S(2), S(3)),
                        };
                    }
                    pixels[(height - 1 - y) * width + x] = p;
                }
            }
            bool alpha = colorType == 4 || colorType == 6 || paletteAlpha != null;
            tex.Resize(width, height, alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24);
            Color[] target = tex.Pixels;
            for (int i = 0; i < pixels.Length; i++) target[i] = pixels[i];
            return true;
        }

        static Color32 Grey(byte v, byte a) => new Color32(v, v, v, a);

        static Color32 PaletteColor(byte[] palette, byte[] alpha, int index) => new Color32(
            palette[index * 3], palette[index * 3 + 1], palette[index * 3 + 2],
            alpha != null && index < alpha.Length ? alpha[index] : (byte)255);

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static uint ReadBigEndian(byte[] buffer, int offset) =>
            (uint)(buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3]);

        static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var word = new byte[4];
            WriteBigEndian(word, 0, (uint)data.Length);
            s.Write(word);
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(data);
            WriteBigEndian(word, 0, Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu);
            s.Write(word);
        }

        static uint Crc(uint crc, byte[] data)
        {
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }
    }
}
