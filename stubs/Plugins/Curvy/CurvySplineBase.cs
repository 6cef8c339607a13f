// Replacement of Curvy: the spline base, positions, user values and orientation along a spline by TF (0..1).
using UnityEngine;

public abstract class CurvySplineBase : MonoBehaviour {
	public abstract Vector3 Interpolate(float tf);
	public abstract Vector3 InterpolateUserValue(float tf, int index);
	public abstract Quaternion GetOrientationFast(float tf);

	// The length in world units, summed over short chords.
	public virtual float Length {
		get {
			const int steps = 64;
			float length = 0f;
			Vector3 last = Interpolate(0f);
			for (int s = 1; s <= steps; s++) {
				Vector3 p = Interpolate((float)s / steps);
				length += Vector3.Distance(last, p);
				last = p;
			}
			return length;
		}
	}
}
