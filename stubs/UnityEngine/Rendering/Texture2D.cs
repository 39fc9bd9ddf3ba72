// Stand-in for Unity's UnityEngine.Texture and Texture2D: keeps Color32 pixels (row 0 at the bottom), reads and writes real PNG.
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, BGRA32 = 14 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		static int nextNativeId;
		internal readonly int nativeId = ++nextNativeId;
		internal int w, h;

		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format { get; private set; }

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		/// <summary>
		/// The mipmap and linear arguments are ignored here, whereas Unity builds a mip chain and
		/// picks the colour space from them.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.format = format;
			Resize(width, height);
		}

		public bool Resize(int width, int height)
		{
			w = width; h = height;
			pixels = new Color32[Math.Max(0, width * height)];
			return true;
		}

		public int GetNativeTextureID() { return nativeId; }

		/// <summary>
		/// Both Apply overloads do nothing here, unlike Unity, which uploads the pixels to the GPU
		/// and, with makeNoLongerReadable, drops the readable copy.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

		int Index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
			else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
			return y * w + x;
		}

		public Color GetPixel(int x, int y) { return w == 0 || h == 0 ? new Color(0f, 0f, 0f, 0f) : (Color)pixels[Index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color; }

		public Color[] GetPixels()
		{
			Color[] c = new Color[pixels.Length];
			for (int i = 0; i < c.Length; i++) c[i] = pixels[i];
			return c;
		}

		public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }

		// Copies from the active render texture (what its camera cleared it to) or the screen, which renders blank (black); a rectangle past the texture logs Unity's error.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			RenderTexture rt = RenderTexture.active;
			if (destX + (int)source.width > w || destY + (int)source.height > h) Debug.LogError("Trying to read pixel out of bounds");
			Color32 c = rt != null ? rt.clearColor : new Color32(0, 0, 0, 255);
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, c);
		}

		public void LoadRawTextureData(byte[] data)
		{
			// Formats other than RGB24 and Alpha8 take 4 bytes per pixel here, though Unity's
			// ARGB4444 and RGB565 take 2; data too short to fill the texture loads only what fits,
			// where Unity reports an error.
			int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
			for (int i = 0; i < pixels.Length && (i + 1) * bpp <= data.Length; i++)
			{
				int o = i * bpp;
				switch (format)
				{
					case TextureFormat.RGB24: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
					case TextureFormat.Alpha8: pixels[i] = new Color32(255, 255, 255, data[o]); break;
					case TextureFormat.ARGB32: pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
					case TextureFormat.BGRA32: pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
					default: pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
				}
			}
		}

		public void LoadRawTextureData(IntPtr data, int size)
		{
			byte[] b = new byte[size];
			Marshal.Copy(data, b, 0, size);
			LoadRawTextureData(b);
		}

		// PNG is decoded; a JPEG keeps a blank body of the size its header gives.
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			if (data == null) return false;
			int pw, ph;
			Color32[] decoded = Png.Decode(data, out pw, out ph);
			if (decoded != null)
			{
				format = TextureFormat.ARGB32;
				w = pw; h = ph;
				pixels = decoded;
				return true;
			}
			if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
			format = TextureFormat.RGB24;
			if (Png.JpegSize(data, out pw, out ph)) Resize(pw, ph);
			else if (w == 0 || h == 0) Resize(8, 8);
			return true;
		}

		public byte[] EncodeToPNG() { return Png.Encode(pixels, w, h); }

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.pixels = (Color32[])pixels.Clone();
			return t;
		}
	}
}
