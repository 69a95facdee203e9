// Stand-in for part of Unity's engine: asset types (Sprite, Texture, Texture2D, ImageConversion, Font, Material, Shader) (engine not rebuilt).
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

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		protected Texture()
		{
		}

		internal int widthValue;
		internal int heightValue;

		public virtual int width {
			get { return widthValue; }
		}

		public virtual int height {
			get { return heightValue; }
		}

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		// Incremented each time the texture's contents are uploaded (Apply).
		public uint updateCount { get; internal set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		bool readable = true;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		// A blank placeholder (no art in this build).
		internal Texture2D() : this(100, 100, TextureFormat.RGBA32, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must not be negative");
			widthValue = width;
			heightValue = height;
			format = textureFormat;
		}

		public TextureFormat format { get; private set; }

		// Pixels are kept on the CPU side only, allocated on first use (transparent black).
		Color[] Pixels {
			get {
				if (!readable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
				if (pixels == null) pixels = new Color[widthValue * heightValue];
				return pixels;
			}
		}

		// Coordinates outside the texture repeat (the default wrap mode).
		int Index(int x, int y)
		{
			x %= widthValue; if (x < 0) x += widthValue;
			y %= heightValue; if (y < 0) y += heightValue;
			return y * widthValue + x;
		}

		public Color GetPixel(int x, int y)
		{
			if (widthValue == 0 || heightValue == 0) return Color.clear;
			return Pixels[Index(x, y)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (widthValue == 0 || heightValue == 0) return;
			Pixels[Index(x, y)] = color;
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels.Clone();
		}

		// A block of blockWidth x blockHeight pixels, row by row from the bottom.
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > widthValue || y + blockHeight > heightValue) {
				throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + widthValue + " or " + y + " + " + blockHeight + " > " + heightValue + ")");
			}
			Color[] src = Pixels;
			Color[] result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++) {
				Array.Copy(src, (y + row) * widthValue + x, result, row * blockWidth, blockWidth);
			}
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, widthValue, heightValue, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null) throw new ArgumentNullException(nameof(colors));
			if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
			if (x < 0 || y < 0 || x + blockWidth > widthValue || y + blockHeight > heightValue) {
				throw new ArgumentException("Texture rectangle is out of bounds");
			}
			Color[] dst = Pixels;
			for (int row = 0; row < blockHeight; row++) {
				Array.Copy(colors, row * blockWidth, dst, (y + row) * widthValue + x, blockWidth);
			}
		}

		// Uploads the pixels; there is no GPU, so this counts the upload and may drop CPU access.
		public void Apply()
		{
			Apply(true, false);
		}

		public void Apply(bool updateMipmaps)
		{
			Apply(updateMipmaps, false);
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			updateCount++;
			if (makeNoLongerReadable) {
				readable = false;
				pixels = null;
			}
		}

		// Copies from the active render target. Nothing is rendered in this stand-in, so the
		// screen area read is transparent black; pixels outside this texture are skipped.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int w = (int)source.width, h = (int)source.height;
			for (int y = 0; y < h; y++) {
				int ty = destY + y;
				if (ty < 0 || ty >= heightValue) continue;
				for (int x = 0; x < w; x++) {
					int tx = destX + x;
					if (tx < 0 || tx >= widthValue) continue;
					Pixels[ty * widthValue + tx] = Color.clear;
				}
			}
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		// Replaces size and contents with a decoded image.
		internal void Replace(int width, int height, Color[] newPixels)
		{
			widthValue = width;
			heightValue = height;
			pixels = newPixels;
			readable = true;
		}
	}

	public static class ImageConversion
	{
		public static byte[] EncodeToPNG(this Texture2D tex)
		{
			return Png.Encode(tex);
		}

		// Decodes a PNG into the texture, which takes the image's size. False if the data is not a PNG this can read.
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
		{
			if (tex == null) throw new ArgumentNullException(nameof(tex));
			if (data == null || data.Length == 0) return false;
			int w, h;
			Color[] px;
			// Only PNG data is decoded here, and only 8-bit, non-interlaced PNG. Unity's LoadImage
			// also reads JPG data, but JPG data gives false in this stub and leaves the texture
			// unchanged.
			if (!Png.TryDecode(data, out w, out h, out px)) return false;
			tex.Replace(w, h, px);
			tex.Apply(true, markNonReadable);
			return true;
		}

		public static bool LoadImage(this Texture2D tex, byte[] data)
		{
			return LoadImage(tex, data, false);
		}
	}

	// A small PNG codec: writes 8-bit RGBA, reads 8-bit greyscale/RGB/palette/grey+alpha/RGBA, not interlaced.
	static class Png
	{
		static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
		static uint[] crcTable;

		static uint Crc(byte[] type, byte[] data)
		{
			if (crcTable == null) {
				uint[] t = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					t[n] = c;
				}
				crcTable = t;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in type) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			foreach (byte b in data) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}

		static void WriteUInt(Stream s, uint v)
		{
			s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
			WriteUInt(s, (uint)data.Length);
			s.Write(t, 0, 4);
			s.Write(data, 0, data.Length);
			WriteUInt(s, Crc(t, data));
		}

		static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

		public static byte[] Encode(Texture2D tex)
		{
			int w = tex.width, h = tex.height;
			Color[] px = tex.GetPixels();
			byte[] raw = new byte[h * (1 + w * 4)];
			int o = 0;
			// PNG rows go top to bottom; texture rows start at the bottom.
			for (int y = h - 1; y >= 0; y--) {
				raw[o++] = 0;
				for (int x = 0; x < w; x++) {
					Color c = px[y * w + x];
					raw[o++] = ToByte(c.r); raw[o++] = ToByte(c.g); raw[o++] = ToByte(c.b); raw[o++] = ToByte(c.a);
				}
			}
			byte[] compressed;
			using (MemoryStream ms = new MemoryStream()) {
				using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
				compressed = ms.ToArray();
			}
			using (MemoryStream png = new MemoryStream()) {
				png.Write(Signature, 0, Signature.Length);
				byte[] ihdr = new byte[13];
				ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
				ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
				ihdr[8] = 8;  // bit depth
				ihdr[9] = 6;  // colour type RGBA
				WriteChunk(png, "IHDR", ihdr);
				WriteChunk(png, "IDAT", compressed);
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static int ReadInt(byte[] d, int p) => (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];

		public static bool TryDecode(byte[] data, out int width, out int height, out Color[] pixels)
		{
			width = 0; height = 0; pixels = null;
			if (data.Length < 8) return false;
			for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;

			int w = 0, h = 0, depth = 0, colorType = -1, interlace = 0;
			byte[] palette = null, paletteAlpha = null;
			MemoryStream idat = new MemoryStream();
			int p = 8;
			try {
				while (p + 8 <= data.Length) {
					int len = ReadInt(data, p);
					string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
					int start = p + 8;
					if (len < 0 || start + len > data.Length) return false;
					if (type == "IHDR") {
						w = ReadInt(data, start); h = ReadInt(data, start + 4);
						depth = data[start + 8]; colorType = data[start + 9]; interlace = data[start + 12];
					} else if (type == "PLTE") {
						palette = new byte[len];
						Array.Copy(data, start, palette, 0, len);
					} else if (type == "tRNS") {
						paletteAlpha = new byte[len];
						Array.Copy(data, start, paletteAlpha, 0, len);
					} else if (type == "IDAT") {
						idat.Write(data, start, len);
					} else if (type == "IEND") {
						break;
					}
					p = start + len + 4;
				}
				if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
				int channels;
				switch (colorType) {
					case 0: channels = 1; break;
					case 2: channels = 3; break;
					case 3: channels = 1; if (palette == null) return false; break;
					case 4: channels = 2; break;
					case 6: channels = 4; break;
					default: return false;
				}
				int stride = w * channels;
				byte[] raw = new byte[h * (stride + 1)];
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) {
					int read = 0;
					while (read < raw.Length) {
						int n = z.Read(raw, read, raw.Length - read);
						if (n <= 0) return false;
						read += n;
					}
				}
				byte[] prev = new byte[stride];
				byte[] cur = new byte[stride];
				Color[] result = new Color[w * h];
				for (int row = 0; row < h; row++) {
					int rp = row * (stride + 1);
					int filter = raw[rp];
					for (int i = 0; i < stride; i++) {
						int x = raw[rp + 1 + i];
						int a = i >= channels ? cur[i - channels] : 0;
						int b = prev[i];
						int c = i >= channels ? prev[i - channels] : 0;
						switch (filter) {
							case 0: break;
							case 1: x += a; break;
							case 2: x += b; break;
							case 3: x += (a + b) >> 1; break;
							case 4: x += Paeth(a, b, c); break;
							default: return false;
						}
						cur[i] = (byte)x;
					}
					int ty = h - 1 - row;
					for (int x = 0; x < w; x++) {
						int q = x * channels;
						byte r, g, bl, al;
						switch (colorType) {
							case 0: r = g = bl = cur[q]; al = 255; break;
							case 2: r = cur[q]; g = cur[q + 1]; bl = cur[q + 2]; al = 255; break;
							case 3: {
								int idx = cur[q];
								if (idx * 3 + 2 >= palette.Length) return false;
								r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2];
								al = paletteAlpha != null && idx < paletteAlpha.Length ? paletteAlpha[idx] : (byte)255;
								break;
							}
							case 4: r = g = bl = cur[q]; al = cur[q + 1]; break;
							default: r = cur[q]; g = cur[q + 1]; bl = cur[q + 2]; al = cur[q + 3]; break;
						}
						result[ty * w + x] = new Color32(r, g, bl, al);
					}
					byte[] t = prev; prev = cur; cur = t;
				}
				width = w; height = h; pixels = result;
				return true;
			} catch (InvalidDataException) {
				return false;
			}
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc) return a;
			if (pb <= pc) return b;
			return c;
		}
	}

	public sealed class Sprite : Object
	{
		Texture2D spriteTexture;
		Rect spriteRect;
		Vector2 spritePivot;     // in pixels from the rect's bottom-left corner
		float spritePixelsPerUnit = 100f;

		// A blank placeholder (no art in this build): 100x100 pixels at 100 pixels per unit, pivot at the centre.
		internal Sprite() : this("Sprite")
		{
		}

		internal Sprite(string spriteName)
		{
			name = spriteName;
			spriteTexture = new Texture2D(100, 100, TextureFormat.RGBA32, false);
			spriteTexture.name = spriteName;
			spriteRect = new Rect(0f, 0f, 100f, 100f);
			spritePivot = new Vector2(50f, 50f);
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		// pivot is normalised to the rect (0..1).
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			if (texture == null) throw new ArgumentNullException(nameof(texture));
			if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height) {
				throw new ArgumentException("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
			}
			Sprite s = new Sprite("");
			s.spriteTexture = texture;
			s.spriteRect = rect;
			s.spritePivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.spritePixelsPerUnit = pixelsPerUnit > 0f ? pixelsPerUnit : 100f;
			return s;
		}

		public Texture2D texture => spriteTexture;
		public Rect rect => spriteRect;
		public Vector2 pivot => spritePivot;
		public float pixelsPerUnit => spritePixelsPerUnit;

		// Local bounds in world units, relative to the pivot.
		public Bounds bounds {
			get {
				Vector3 size = new Vector3(spriteRect.width / spritePixelsPerUnit, spriteRect.height / spritePixelsPerUnit, 0f);
				Vector3 center = new Vector3((spriteRect.width / 2f - spritePivot.x) / spritePixelsPerUnit, (spriteRect.height / 2f - spritePivot.y) / spritePixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public sealed class Font : Object
	{
		public Font()
		{
		}

		public Font(string name)
		{
			this.name = name;
		}
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader(string name)
		{
			this.name = name;
		}

		// No shader sources exist in this build; each name stands for one shared shader object.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			// Any non-null name gets a shader object here, even a name no shader has. Unity's
			// Shader.Find returns null for a shader it cannot find.
			if (!shaders.TryGetValue(name, out s)) {
				s = new Shader(name);
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader == null ? "" : shader.name;
		}

		public Material(Material source)
		{
			if (source == null) throw new ArgumentNullException(nameof(source));
			name = source.name;
			shader = source.shader;
			foreach (var kv in source.colors) colors[kv.Key] = kv.Value;
			foreach (var kv in source.floats) floats[kv.Key] = kv.Value;
			foreach (var kv in source.textures) textures[kv.Key] = kv.Value;
		}

		// A material with the default sprite shader, for placeholders.
		internal Material() : this(Shader.Find("Sprites/Default"))
		{
		}

		public Shader shader { get; set; }

		public Color color {
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture {
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }

		// Unset colours read as white for "_Color" (the shaders' default tint), else transparent black.
		public Color GetColor(string propertyName)
		{
			Color c;
			if (colors.TryGetValue(propertyName, out c)) return c;
			return propertyName == "_Color" ? Color.white : Color.clear;
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

		public float GetFloat(string propertyName)
		{
			float f;
			return floats.TryGetValue(propertyName, out f) ? f : 0f;
		}

		public void SetInt(string propertyName, int value) { floats[propertyName] = value; }
		public int GetInt(string propertyName) => (int)GetFloat(propertyName);

		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }

		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return textures.TryGetValue(propertyName, out t) ? t : null;
		}

		public bool HasProperty(string propertyName)
		{
			// Unity answers from the properties the material's shader declares. This stub keeps no
			// property lists: it answers true for a name that has been set on this material, and
			// always for _Color and _MainTex, whatever the shader.
			return colors.ContainsKey(propertyName) || floats.ContainsKey(propertyName) || textures.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
		}
	}
}
