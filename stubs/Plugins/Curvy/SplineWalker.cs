// Replacement of Curvy: SplineWalker, which moves its object along its Spline at Speed world units a second, TF clamped to 0..1.
using UnityEngine;

public class SplineWalker : MonoBehaviour {
	public CurvySplineBase Spline;
	public float InitialF;
	public float Speed;
	public bool SetOrientation = true;

	float tf;

	public float TF {
		get { return tf; }
		set { tf = Mathf.Clamp01(value); }
	}

	void Start() {
		TF = InitialF;
		Place();
	}

	void Update() {
		if (Spline == null) return;
		float length = Spline.Length;
		if (Speed != 0f) TF = length > 0f ? tf + Speed * Time.deltaTime / length : (Speed > 0f ? 1f : 0f);
		Place();
	}

	void Place() {
		if (Spline == null) return;
		transform.position = Spline.Interpolate(tf);
		if (SetOrientation) transform.rotation = Spline.GetOrientationFast(tf);
	}
}
