// Stand-in for the image codec inside Unity's Texture2D: PNG (8-bit RGB, RGBA) and the JPEG header size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		static int BE(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }

		// Returns the pixels bottom row first, or null when the data is not a PNG this reads.
		public static Color32[] Decode(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data.Length < 8) return null;
			for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return null;
			int depth = 0, type = 0, interlace = 0;
			MemoryStream idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length; )
			{
				int len = BE(data, p);
				string kind = Encoding.ASCII.GetString(data, p + 4, 4);
				int o = p + 8;
				if (len < 0 || o + len > data.Length) return null;
				if (kind == "IHDR") { width = BE(data, o); height = BE(data, o + 4); depth = data[o + 8]; type = data[o + 9]; interlace = data[o + 12]; }
				else if (kind == "IDAT") idat.Write(data, o, len);
				else if (kind == "IEND") break;
				p = o + len + 4;
			}
			int channels = type == 2 ? 3 : type == 6 ? 4 : 0;
			// Only 8-bit RGB and RGBA images without interlacing are read, and any other PNG gives
			// null here, whereas Unity's LoadImage also reads palette and greyscale PNGs.
			if (depth != 8 || channels == 0 || interlace != 0 || width <= 0 || height <= 0 || idat.Length < 2) return null;
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			using (DeflateStream z = new DeflateStream(new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2), CompressionMode.Decompress))
				for (int got = 0, n; got < raw.Length; got += n)
					if ((n = z.Read(raw, got, raw.Length - got)) <= 0) return null;
			Color32[] px = new Color32[width * height];
			byte[] prev = new byte[stride], cur = new byte[stride];
			for (int y = 0; y < height; y++)
			{
				int f = raw[y * (stride + 1)];
				for (int x = 0; x < stride; x++)
				{
					int a = x >= channels ? cur[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
					int v = raw[y * (stride + 1) + 1 + x];
					switch (f)
					{
						case 1: v += a; break;
						case 2: v += b; break;
						case 3: v += (a + b) / 2; break;
						case 4:
							int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
							v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
							break;
					}
					cur[x] = (byte)v;
				}
				int row = (height - 1 - y) * width;
				for (int x = 0; x < width; x++)
				{
					int i = x * channels;
					switch (type)
					{
						case 2: px[row + x] = new Color32(cur[i], cur[i + 1], cur[i + 2], 255); break;
						default: px[row + x] = new Color32(cur[i], cur[i + 1], cur[i + 2], cur[i + 3]); break;
					}
				}
				byte[] t = prev; prev = cur; cur = t;
			}
			return px;
		}

		// RGBA8 PNG, no filtering, one IDAT holding a zlib stream.
		public static byte[] Encode(Color32[] px, int width, int height)
		{
			byte[] raw = new byte[(width * 4 + 1) * height];
			for (int y = 0, o = 0; y < height; y++)
			{
				raw[o++] = 0;
				for (int x = 0; x < width; x++)
				{
					Color32 c = px[(height - 1 - y) * width + x];
					raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
				}
			}
			MemoryStream zs = new MemoryStream();
			zs.WriteByte(0x78); zs.WriteByte(0x9C);
			using (DeflateStream d = new DeflateStream(zs, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
			uint s1 = 1, s2 = 0;
			foreach (byte b in raw) { s1 = (s1 + b) % 65521; s2 = (s2 + s1) % 65521; }
			WriteInt(zs, (int)((s2 << 16) | s1));

			MemoryStream png = new MemoryStream();
			png.Write(Signature, 0, 8);
			byte[] ihdr = new byte[13];
			Put(ihdr, 0, width); Put(ihdr, 4, height);
			ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", zs.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Put(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void WriteInt(Stream s, int v) { byte[] b = new byte[4]; Put(b, 0, v); s.Write(b, 0, 4); }

		static void Chunk(Stream s, string kind, byte[] body)
		{
			byte[] head = Encoding.ASCII.GetBytes(kind);
			WriteInt(s, body.Length);
			s.Write(head, 0, 4);
			s.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xFFFFFFFF, head), body) ^ 0xFFFFFFFF;
			WriteInt(s, (int)crc);
		}

		static uint Crc(uint crc, byte[] b)
		{
			if (crcTable == null)
			{
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			foreach (byte x in b) crc = crcTable[(crc ^ x) & 0xFF] ^ (crc >> 8);
			return crc;
		}

		// Width and height from a JPEG's start-of-frame segment.
		public static bool JpegSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			for (int p = 2; p + 9 < d.Length; )
			{
				if (d[p] != 0xFF) return false;
				int m = d[p + 1];
				if (m == 0xFF) { p++; continue; }
				int len = (d[p + 2] << 8) | d[p + 3];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					height = (d[p + 5] << 8) | d[p + 6];
					width = (d[p + 7] << 8) | d[p + 8];
					return width > 0 && height > 0;
				}
				p += 2 + len;
			}
			return false;
		}
	}
}
