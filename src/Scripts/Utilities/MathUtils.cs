using UnityEngine;

public class MathUtils {

	public static float TriangleArea(Vector3 v0, Vector3 v1, Vector3 v2) {
		// http://math.stackexchange.com/a/128999
		Vector3 a = v1 - v0;
		Vector3 b = v2 - v0;
		Vector3 cross = Vector3.Cross(a, b);
		return (		// Also called "magnitude squared"
			0.5f *		// Normally we divide by 2, but since we just want a
				        // relative value, we can multiply by 0.5f
			Vector3.Dot(cross, cross)
				);
	}

	public static float LerpDeltaTime(float from, float to, float speed, float timeDelta) {
		float sign = Mathf.Sign(to - from);
		from += sign * speed * timeDelta;
		if (sign > 0) {
			from = Mathf.Min(from, to);
		} else {
			from = Mathf.Max(from, to);
		}
		return from;
	}

	public static float SmoothStepPow(float from, float to, float v, int iters) {
		for (int i = 0; i < iters; i++) {
			v = Mathf.SmoothStep(from, to, v);
		}
		return v;
	}

}
