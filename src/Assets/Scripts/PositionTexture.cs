/*
 * Builds a position texture and a normal map from a source texture, treating the source as square
 * and using its width for both sides. CreateTexture runs as a coroutine: it hands the pixels to
 * CreateTextureFunc, which does the work on a thread-pool worker. The worker turns each pixel
 * whose red exceeds 0.2 into a jittered point in [-1,1]·scale. It then writes depthDensity copies
 * of each point into consecutive texels, spreading them along z by ±depth. Each copy also gets a
 * normal taken from the red-channel slope at that point. The coroutine polls a flag set by the
 * worker's callback and then creates the Texture2D objects on the main thread, as Unity requires.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Collections;

public static class PositionTexture
{
	public static IEnumerator CreateTexture(Texture2D tex, float depth, int depthDensity, float scale, Action<Texture2D, Texture2D> doneCallback = null)
	{
		Texture2D postex = null;
		Texture2D normalMap = null;
		Color[] pixs = null;
		Color[] nrms = null;
		bool done = false;

		// Pixels are read here on the main thread; the lambda stores both arrays before it raises
		// done.
		CreateTextureFunc(tex, depth, depthDensity, scale, (Color[] pos, Color[] nrm) => { pixs = pos; nrms = nrm; done = true; });

		while (!done)
			yield return null;

		yield return null;

		int s = tex.width;

		// A half-float linear format keeps raw positions. Point filtering stops neighbouring
		// positions from being blended.
		postex = new Texture2D(s, s, TextureFormat.RGBAHalf, false, linear: true);
		postex.filterMode = FilterMode.Point;
		postex.SetPixels(pixs);
		postex.Apply();

		normalMap = new Texture2D(s, s, TextureFormat.RGBAHalf, false, linear: true);
		normalMap.filterMode = FilterMode.Bilinear;
		normalMap.wrapMode = TextureWrapMode.Repeat;
		normalMap.SetPixels(nrms);
		normalMap.Apply();

		if (doneCallback != null)
			doneCallback(postex, normalMap);
	}

	/// <summary>
	/// Returns a value in (-1,1). Above an exponent of about 24 the product is a whole float and
	/// the remainder is 0; large negative exponents give values near 0. Only exponents near zero
	/// therefore give sizeable values.
	/// </summary>
	private static float NextFloat(System.Random random)
	{
		double mantissa = (random.NextDouble() * 2.0) - 1.0;
		double exponent = Math.Pow(2.0, random.Next(-126, 128));
		return (float)(mantissa * exponent) % 1;
	}

	private static Vector3 GetPointWithRandom(System.Random rnd, Vector3 p, float scale)
	{
		float v = PositionTexture.NextFloat(rnd);
		float v2 = PositionTexture.NextFloat(rnd);
		float v3 = PositionTexture.NextFloat(rnd);

		// Each axis moves by at most 0.001·scale.
		p += (0.001f * scale) * new Vector3(v, v2, v3);

		return p;
	}

	static void CreateTextureFunc(Texture2D tex, float depth, int depthDensity, float scale, Action<Color[], Color[]> doneCallback = null)
	{
		var t = tex.width;
		Color[] pixels = tex.GetPixels();

		ThreadPool.QueueUserWorkItem((o) =>
		{
			// A fixed seed makes the same input give the same output on every run.
			var rnd = new System.Random(98357634);

			var size = t;
			Color[] pixs = new Color[size * size];
			Color[] nrms = new Color[size * size];

			for (int i = 0; i < pixs.Length; i++)
			{
				// Texels that no point reaches keep this large value and alpha 0.
				pixs[i] = new Color(1000000, 1000000, 1000000, 0);
			}
			for (int i = 0; i < nrms.Length; i++)
			{
				nrms[i] = Color.black;
			}

			var inPoints = new Vector3[System.Convert.ToInt32(Mathf.Pow(size, 2))];
			int count = 0;
			// Matching pixels are packed to the front, so only the first count entries of inPoints
			// are used.
			for (int i = 0; i < Mathf.Pow(size, 2); i++)
			{
				int x = i % size;
				int y = i / size;
				int offset = y * size + x;

				var col = pixels[offset];

				inPoints[i] = Vector3.zero;
				if (col.r > 0.2f)
				{
					var p = scale * GetPosition(x, y, size);
					p = GetPointWithRandom(rnd, p, scale);
					inPoints[count] = p;
					count++;
				}
			}

			int p2 = 0;
			// With depthDensity=4, h=2, so j=0..3 gives z offsets of -1, -0.5, 0 and 0.5 times
			// depth.
			float h = depthDensity / 2.0f;
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < depthDensity; j++)
				{
					var p = inPoints[i];

					// p2 is the running output index. Writes stop once count·depthDensity exceeds
					// the texel count.
					float x = p2 % size;
					float y = p2 / size;

					int flX = System.Convert.ToInt32(Math.Floor(x));
					int flY = System.Convert.ToInt32(Math.Floor(y));
					int offset2 = flY * size + flX;

					if (p2 >= 0 && offset2 < pixs.Length)
					{
						p = GetPointWithRandom(rnd, p, scale);
						// Alpha is 0.1+0.9·NextFloat, so it can range from below zero up to 1.
						pixs[flY * size + flX] = new Color(p.x, p.y, p.z + ((j - h) / h) * depth, 0.1f + 0.9f * NextFloat(rnd));

						Vector3 normal = Vector3.zero;

						int x1, y1;
						// Maps the point back to a source pixel. With size 256, p.x/scale=0 gives
						// column 128.
						x1 = System.Convert.ToInt32(Mathf.Floor(PositionTexture.ConvertToRange(p.x / scale, -1, 1, 0, 1) * size));
						y1 = System.Convert.ToInt32(Mathf.Floor(PositionTexture.ConvertToRange(p.y / scale, -1, 1, 0, 1) * size));
						normal = GetNormalFromPixel(pixels, x1, y1, false, size);

						nrms[flY * size + flX] = new Color(normal.x, normal.y, normal.z, 1f);
					}

					p2++;
				}
			}

			if (doneCallback != null)
				doneCallback(pixs, nrms);
		});
	}

	private static float ConvertToRange(float oldValue, float oldMin, float oldMax, float newMin, float newMax)
	{
		return ((oldValue - oldMin) / (oldMax - oldMin)) * (newMax - newMin) + newMin;
	}

	/// <summary>
	/// For s=256, x=0 maps to -1, x=128 to 0 and x=255 to about 0.992.
	/// </summary>
	private static Vector3 GetPosition(int x, int y, int s)
	{
		float h = s / 2.0f;

		float _x = (x - h) / h;
		float _y = (y - h) / h;

		return new Vector3(_x, _y, 0);
	}

	/// <summary>
	/// Only the flat index is clamped, so a neighbour past a row edge reads from the adjacent row.
	/// </summary>
	private static Color GetPixel(Color[] pixels, int x, int y, int s)
	{
		int i = y * s + x;
		i = Mathf.Clamp(i, 0, pixels.Length - 1);

		return pixels[i];
	}

	/// <summary>
	/// Uses central differences of red: a=r(x-1)-r(x+1) and b=r(y-1)-r(y+1). Equal differences,
	/// including flat areas, return (0,0,-1). Otherwise the cross product gives (-a,b,-1),
	/// normalised.
	/// </summary>
	static private Vector3 GetNormalFromPixel(Color[] pixels, int x, int y, bool front, int s)
	{
		float leftBack, point1, rightBack, twoPoints;
		Vector3 normal = new Vector3(0, 0, -1);
		leftBack = GetPixel(pixels, x + 1, y, s).r;
		rightBack = GetPixel(pixels, x - 1, y, s).r;

		leftBack = rightBack - leftBack;
		point1 = GetPixel(pixels, x, y + 1, s).r;
		rightBack = GetPixel(pixels, x, y - 1, s).r;

		twoPoints = rightBack - point1;

		if ((leftBack - twoPoints) == 0)
		{
			normal = new Vector3(0, 0, -1);
			return normal.normalized;
		}

		normal = Vector3.Cross(new Vector3(-1, 0, leftBack), new Vector3(0, 1, twoPoints));
		return normal.normalized;
	}
}
