// Engine stand-in: Texture and its kinds; Texture2D keeps its pixels (with a real PNG encoder and decoder), RenderTexture its size and blitted pixels.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine {
	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public int anisoLevel = 1;

		// The pixels, bottom row first, or null when there are none to read.
		internal virtual Color[] Pixels { get { return null; } }
	}

	public class Texture2D : Texture {
		public TextureFormat format { get; private set; }
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		/// <summary>
		/// The mipmap and linear arguments are ignored and no mip chain is kept, whereas in Unity
		/// they choose whether mip levels exist and whether the texture is sampled as sRGB or
		/// linear.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear) {
			this.width = width;
			this.height = height;
			this.format = format;
			pixels = new Color[width * height];
		}

		internal override Color[] Pixels { get { return pixels; } }

		internal override Object CloneObject() {
			Texture2D copy = (Texture2D)base.CloneObject();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}

		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
		}

		public Color GetPixel(int x, int y) {
			// Out-of-range coordinates are always clamped here, whatever wrapMode is set, whereas
			// Unity clamps or repeats them according to the texture's wrap mode.
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}

		public void SetPixels(Color[] colors) { System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length)); }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		/// <summary>
		/// Does nothing here because no GPU copy exists, whereas in Unity Apply uploads the pixels
		/// set since the last call to the GPU.
		/// </summary>
		public void Apply() { }

		public void Resize(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		// Copies from the active RenderTexture's pixels, black where it has none.
		public void ReadPixels(Rect source, int destX, int destY) {
			RenderTexture rt = RenderTexture.active;
			Color[] src = rt != null ? rt.Pixels : null;
			for (int y = 0; y < (int)source.height; y++) {
				int sx0 = (int)source.x, sy0 = (int)source.y + y, dy = destY + y, w = (int)source.width;
				if (src != null && sx0 >= 0 && sy0 >= 0 && sx0 + w <= rt.width && sy0 < rt.height && destX >= 0 && dy >= 0 && destX + w <= width && dy < height) {
					System.Array.Copy(src, sy0 * rt.width + sx0, pixels, dy * width + destX, w); // the whole row lies inside both
					continue;
				}
				for (int x = 0; x < (int)source.width; x++) {
					int sx = (int)source.x + x, sy = (int)source.y + y;
					Color c = src != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? src[sy * rt.width + sx] : Color.black;
					SetPixel(destX + x, destY + y, c);
				}
			}
		}

		public byte[] EncodeToPNG() {
			byte[] raw = new byte[height * (width * 4 + 1)];
			int i = 0;
			for (int y = height - 1; y >= 0; y--) {
				raw[i++] = 0;
				for (int x = 0; x < width; x++) {
					Color c = pixels[y * width + x];
					raw[i++] = ToByte(c.r); raw[i++] = ToByte(c.g); raw[i++] = ToByte(c.b); raw[i++] = ToByte(c.a);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
			byte[] header = new byte[13];
			PutInt(header, 0, width);
			PutInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads 8-bit RGB or RGBA PNGs (as EncodeToPNG writes them); other data keeps the texture as it was, as Unity answers a bad file.
		public bool LoadImage(byte[] data) {
			// JPG data returns false here, whereas Unity's LoadImage also decodes JPG files.
			try {
				if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80) return false;
				int w = GetInt(data, 16), h = GetInt(data, 20), depth = data[24], type = data[25];
				if (depth != 8 || (type != 2 && type != 6) || data[28] != 0) return false;
				int bpp = type == 6 ? 4 : 3, stride = w * bpp;
				MemoryStream idat = new MemoryStream();
				for (int p = 8; p + 8 <= data.Length;) {
					int len = GetInt(data, p);
					string kind = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
					if (kind == "IDAT") idat.Write(data, p + 8, len);
					p += 12 + len;
				}
				idat.Position = 0;
				byte[] raw = new byte[h * (stride + 1)];
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) {
					int read = 0, n;
					while (read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0) read += n;
				}
				byte[] prev = new byte[stride], row = new byte[stride];
				Resize(w, h);
				for (int y = 0; y < h; y++) {
					int filter = raw[y * (stride + 1)];
					for (int x = 0; x < stride; x++) {
						int a = x >= bpp ? row[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0;
						int v = raw[y * (stride + 1) + 1 + x];
						if (filter == 1) v += a;
						else if (filter == 2) v += b;
						else if (filter == 3) v += (a + b) / 2;
						else if (filter == 4) v += Paeth(a, b, c);
						row[x] = (byte)v;
					}
					for (int x = 0; x < w; x++)
						pixels[(h - 1 - y) * w + x] = new Color(row[x * bpp] / 255f, row[x * bpp + 1] / 255f, row[x * bpp + 2] / 255f, bpp == 4 ? row[x * bpp + 3] / 255f : 1f);
					byte[] t = prev; prev = row; row = t;
				}
				return true;
			} catch (System.Exception) {
				return false;
			}
		}

		static int Paeth(int a, int b, int c) {
			int p = a + b - c, pa = System.Math.Abs(p - a), pb = System.Math.Abs(p - b), pc = System.Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static byte ToByte(float v) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }
		static int GetInt(byte[] b, int i) { return (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3]; }
		static void PutInt(byte[] b, int i, int v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

		static uint[] crcTable;

		static void WriteChunk(Stream s, string kind, byte[] data) {
			byte[] len = new byte[4];
			PutInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			byte[] body = new byte[4 + data.Length];
			System.Text.Encoding.ASCII.GetBytes(kind, 0, 4, body, 0);
			System.Array.Copy(data, 0, body, 4, data.Length);
			s.Write(body, 0, body.Length);
			if (crcTable == null) {
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++) {
					uint c = n;
					for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in body) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			byte[] end = new byte[4];
			PutInt(end, 0, (int)(crc ^ 0xFFFFFFFFu));
			s.Write(end, 0, 4);
		}
	}

	public class Texture3D : Texture {
		public int depth { get; private set; }
		public TextureFormat format { get; private set; }
		Color[] pixels;

		public Texture3D(int width, int height, int depth, TextureFormat format, bool mipmap) {
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			pixels = new Color[width * height * depth];
		}

		internal override Object CloneObject() {
			Texture3D copy = (Texture3D)base.CloneObject();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}

		public void SetPixels(Color[] colors) { System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length)); }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void Apply() { }
	}

	public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

	public class Cubemap : Texture {
		public TextureFormat format { get; private set; }
		Color[][] faces = new Color[6][];

		public Cubemap(int size, TextureFormat format, bool mipmap) {
			width = height = size;
			this.format = format;
			for (int i = 0; i < 6; i++) faces[i] = new Color[size * size];
		}

		internal override Object CloneObject() {
			Cubemap copy = (Cubemap)base.CloneObject();
			copy.faces = new Color[6][];
			for (int i = 0; i < 6; i++) copy.faces[i] = (Color[])faces[i].Clone();
			return copy;
		}

		public Color[] GetPixels(CubemapFace face) { return (Color[])faces[(int)face].Clone(); }
		public void SetPixels(Color[] colors, CubemapFace face) { System.Array.Copy(colors, faces[(int)face], System.Math.Min(colors.Length, faces[(int)face].Length)); }
		public void Apply() { }
	}

	public struct RenderBuffer {
		internal RenderTexture texture;
		internal bool isDepth;
	}

	public class RenderTexture : Texture {
		public static RenderTexture active;
		public int depth;
		public RenderTextureFormat format;
		public RenderTextureReadWrite readWrite;
		public bool useMipMap;
		public bool autoGenerateMips = true;
		bool created;
		Color[] pixels;

		static RenderTexture() { Host.Resetting += () => active = null; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) {
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			this.readWrite = readWrite;
		}

		// Pixels exist once something was blitted into the texture.
		internal override Color[] Pixels { get { return pixels; } }

		internal void WritePixels(Color[] source, int sourceWidth, int sourceHeight) {
			created = true;
			if (pixels == null || pixels.Length != width * height) pixels = new Color[width * height];
			int[] columns = new int[width];
			for (int x = 0; x < width; x++) columns[x] = x * sourceWidth / width;
			for (int y = 0, last = -1; y < height; y++) {
				int sy = y * sourceHeight / height;
				if (sy == last) System.Array.Copy(pixels, (y - 1) * width, pixels, y * width, width); // the same source row as the row before
				else if (sourceWidth == width) System.Array.Copy(source, sy * sourceWidth, pixels, y * width, width);
				else for (int x = 0; x < width; x++) pixels[y * width + x] = source[sy * sourceWidth + columns[x]];
				last = sy;
			}
		}

		internal void Fill(Color color) {
			if (pixels != null) for (int i = 0; i < pixels.Length; i++) pixels[i] = color;
		}

		internal override Object CloneObject() {
			RenderTexture copy = (RenderTexture)base.CloneObject();
			copy.pixels = pixels == null ? null : (Color[])pixels.Clone();
			return copy;
		}

		public RenderBuffer colorBuffer { get { return new RenderBuffer { texture = this }; } }
		public RenderBuffer depthBuffer { get { return new RenderBuffer { texture = this, isDepth = true }; } }

		public bool Create() { created = true; return true; }
		public bool IsCreated() { return created; }
		public void Release() { created = false; pixels = null; }

		public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
		/// <summary>
		/// Each call makes a new texture here, whereas Unity's GetTemporary reuses a released
		/// texture from its pool when one matches the request.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) {
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			rt.Create();
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp) {
			if (temp == null) return;
			temp.Release();
			if (active == temp) active = null;
		}
	}

	// A blank movie of no length: it is ready at once and has played to its end as soon as it plays.
	public class MovieTexture : Texture {
		public bool loop;
		public AudioClip audioClip { get; internal set; }
		public float duration { get { return 0f; } }
		public bool isReadyToPlay { get { return true; } }
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = duration > 0f; }
		public void Pause() { isPlaying = false; }
		public void Stop() { isPlaying = false; }
	}
}
