// Engine stand-in: Random, Unity's random numbers, backed by System.Random and seedable through InitState or seed.
using System;

namespace UnityEngine {
	public static class Random {
		/// <summary>
		/// The same seed gives different sequences here than in Unity, whose Random uses its own
		/// xorshift generator rather than System.Random.
		/// </summary>
		static int s_Seed = Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		public static void InitState(int seed) {
			s_Seed = seed;
			s_Rng = new System.Random(seed);
		}
		public static int seed { get { return s_Seed; } set { InitState(value); } }

		// 0..1, both inclusive.
		public static float value { get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max) {
			if (min < max) return s_Rng.Next(min, max);
			if (min > max) return s_Rng.Next(max + 1, min + 1);
			return min;
		}

		public static Vector3 onUnitSphere {
			get {
				float z = Range(-1f, 1f), phi = Range(0f, Mathf.PI * 2f), r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi), z);
			}
		}
		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }
		public static Vector2 insideUnitCircle {
			get {
				float phi = Range(0f, Mathf.PI * 2f), r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(phi), r * (float)Math.Sin(phi));
			}
		}
		public static Quaternion rotation {
			get {
				float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
				float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
				return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
			}
		}
	}
}
