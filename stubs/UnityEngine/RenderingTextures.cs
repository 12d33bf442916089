// Stand-in for the Unity engine's textures (UnityEngine.Texture, Texture2D, RenderTexture and their formats):
// a Texture2D keeps its pixels in memory and encodes them as a real PNG; render textures are sized
// holders handed out and taken back by the temporary pool. Nothing is drawn, so the screen reads black.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3 }
    public enum RenderTextureFormat { ARGB32 = 0, RGB565 = 4 }

    public partial class Texture
    {
        protected int m_Width;
        protected int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public partial class Texture2D
    {
        [NonSerialized] Color32[] m_Pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            m_Pixels = new Color32[width * height];
        }

        /// <summary>Copies a block of the screen into the texture: nothing is drawn, so it is opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y;
                    if (tx < m_Width && ty < m_Height) m_Pixels[ty * m_Width + tx] = new Color32(0, 0, 0, 255);
                }
        }

        /// <summary>Sends the pixels to the graphics card: there is none.</summary>
        public void Apply() { }

        /// <summary>The pixels as an RGB PNG file, top row first as PNG wants (the texture's row 0 is the bottom).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new byte[13];
            WriteBigEndian(header, 0, (uint)m_Width);
            WriteBigEndian(header, 4, (uint)m_Height);
            header[8] = 8; // bits per sample
            header[9] = 2; // truecolour, no alpha
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBigEndian(byte[] buffer, int at, uint value)
        {
            buffer[at] = (byte)(value >> 24); buffer[at + 1] = (byte)(value >> 16); buffer[at + 2] = (byte)(value >> 8); buffer[at + 3] = (byte)value;
        }

        static void WriteChunk(Stream png, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            png.Write(length, 0, 4);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            png.Write(typeAndData, 0, typeAndData.Length);
            var tail = new byte[4];
            WriteBigEndian(tail, 0, Crc32.Of(typeAndData));
            png.Write(tail, 0, 4);
        }
    }

    public partial class RenderTexture
    {
        static readonly List<RenderTexture> s_free = new List<RenderTexture>();

        int m_Depth;
        RenderTextureFormat m_Format;

        public int antiAliasing = 1;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Depth = depth;
            m_Format = format;
        }

        /// <summary>Tells the graphics card the contents may be dropped: nothing to do here.</summary>
        public void DiscardContents() { }

        /// <summary>A released temporary of the same size and format if there is one, else a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture rt = s_free.Find(t => t && t.m_Width == width && t.m_Height == height && t.m_Depth == depthBuffer && t.m_Format == format);
            if (rt == null) return new RenderTexture(width, height, depthBuffer, format);
            s_free.Remove(rt);
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !s_free.Contains(temp)) s_free.Add(temp);
        }
    }
}
