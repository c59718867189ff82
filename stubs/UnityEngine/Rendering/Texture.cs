// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Graphics.Blit (engine stand-in): pixels kept as RGB24/RGBA32 bytes, rows bottom-up; PNG through Hjg.Pngcs.
using System;
using System.IO;
using Hjg.Pngcs;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        internal int w, h, channels;
        internal byte[] data = new byte[0];

        public int width { get { return w; } }
        public int height { get { return h; } }

        internal void Allocate(int width, int height, int channelCount)
        {
            w = Math.Max(0, width); h = Math.Max(0, height); channels = channelCount;
            data = new byte[w * h * channels];
        }

        // Pixel as RGBA bytes; a format without alpha reads as opaque.
        internal void Read(int x, int y, byte[] rgba)
        {
            int i = (y * w + x) * channels;
            if (channels == 1) { rgba[0] = rgba[1] = rgba[2] = 255; rgba[3] = data[i]; return; }
            rgba[0] = data[i]; rgba[1] = data[i + 1]; rgba[2] = data[i + 2];
            rgba[3] = channels == 4 ? data[i + 3] : (byte)255;
        }
        internal void Write(int x, int y, byte[] rgba)
        {
            int i = (y * w + x) * channels;
            if (channels == 1) { data[i] = rgba[3]; return; }
            data[i] = rgba[0]; data[i + 1] = rgba[1]; data[i + 2] = rgba[2];
            if (channels == 4) data[i + 3] = rgba[3];
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and only the top level is stored, so GetRawTextureData holds no mip
        /// levels; in Unity a mipmapped texture's raw data includes them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reset(width, height, textureFormat); }

        void Reset(int width, int height, TextureFormat textureFormat)
        {
            format = textureFormat;
            Allocate(width, height, textureFormat == TextureFormat.RGB24 ? 3 : textureFormat == TextureFormat.Alpha8 ? 1 : 4);
        }

        // Pixels already live on this side; nothing to upload.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // Copies from the active render texture (blank when none is active: nothing draws to the screen).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture src = RenderTexture.active;
            var p = new byte[4];
            int sx0 = (int)source.x, sy0 = (int)source.y, sw = (int)source.width, sh = (int)source.height;
            for (int y = 0; y < sh; y++)
                for (int x = 0; x < sw; x++)
                {
                    int dx = destX + x, dy = destY + y, sx = sx0 + x, sy = sy0 + y;
                    if (dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    if (src != null && sx >= 0 && sy >= 0 && sx < src.width && sy < src.height) src.Read(sx, sy, p);
                    else { p[0] = p[1] = p[2] = 0; p[3] = 255; }
                    Write(dx, dy, p);
                }
        }

        public byte[] GetRawTextureData() { return (byte[])data.Clone(); }
        public void LoadRawTextureData(byte[] rawData)
        {
            // Unity throws a UnityException here rather than ArgumentException.
            if (rawData.Length < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            Array.Copy(rawData, data, data.Length);
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = channels != 3;
            var info = new ImageInfo(w, h, 8, alpha);
            var stream = new MemoryStream();
            var writer = new PngWriter(stream, info);
            var row = new byte[w * info.Channels];
            var p = new byte[4];
            for (int r = 0; r < h; r++)
            {
                for (int x = 0; x < w; x++)
                {
                    Read(x, h - 1 - r, p);
                    Array.Copy(p, 0, row, x * info.Channels, info.Channels);
                }
                writer.WriteRowByte(row, r);
            }
            writer.End();
            return stream.ToArray();
        }

        // PNG bytes replace the texture's size and pixels (as RGBA32); false when the bytes are not a PNG it can read.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                // Only PNG is read and palette PNGs give false; Unity's LoadImage also reads JPG.
                var reader = new PngReader(new MemoryStream(data));
                ImageInfo info = reader.ImgInfo;
                if (info.Indexed) { reader.End(); return false; }
                reader.SetUnpackedMode(true);
                int max = (1 << info.BitDepth) - 1, c = info.Channels;
                Reset(info.Cols, info.Rows, TextureFormat.RGBA32);
                var p = new byte[4];
                for (int r = 0; r < info.Rows; r++)
                {
                    int[] line = reader.ReadRowInt(r).Scanline;
                    for (int x = 0; x < info.Cols; x++)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            int src = c >= 3 ? (k < 3 ? k : 3) : (k < 3 ? 0 : 1);
                            p[k] = src < c ? (byte)(line[x * c + src] * 255 / max) : (byte)255;
                        }
                        Write(x, info.Rows - 1 - r, p);
                    }
                }
                reader.End();
                return true;
            }
            catch (Exception) { return false; }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }

        public RenderTexture(int width, int height, int depth) { Allocate(width, height, 4); this.depth = depth; }
    }

    public static class Graphics
    {
        // Copies source into dest, scaled to dest's size by nearest pixel.
        public static void Blit(Texture source, RenderTexture dest)
        {
            // A null dest returns without copying here, whereas Unity then blits to the screen;
            // Unity also samples by the source's filter mode rather than by nearest pixel.
            if (dest == null || source == null || source.width == 0 || source.height == 0) return;
            var p = new byte[4];
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    source.Read(x * source.width / dest.width, y * source.height / dest.height, p);
                    dest.Write(x, y, p);
                }
        }
    }
}
