// Replacement of Curvy: a Catmull-Rom spline through the world positions of its control points (its CurvySplineSegment children, in order).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// In this stub, TF is spread evenly over the control-point segments, each evaluated as Catmull-Rom
/// with the end points repeated, and the spline is never closed; Curvy's own CurvySpline lets its
/// interpolation mode be chosen and can be closed. User values are lerped linearly between a
/// segment's two points.
/// </summary>
public class CurvySpline : CurvySplineBase {
	List<CurvySplineSegment> controlPoints = new List<CurvySplineSegment>();

	public List<CurvySplineSegment> ControlPoints {
		get {
			if (controlPoints.Count == 0) _RefreshHierarchy();
			return controlPoints;
		}
	}

	public int ControlPointCount {
		get { return ControlPoints.Count; }
	}

	void Awake() {
		_RefreshHierarchy();
	}

	public void _RefreshHierarchy() {
		controlPoints = new List<CurvySplineSegment>();
		for (int c = 0; c < transform.childCount; c++) {
			CurvySplineSegment cp = transform.GetChild(c).GetComponent<CurvySplineSegment>();
			if (cp != null) controlPoints.Add(cp);
		}
	}

	public override Vector3 Interpolate(float tf) {
		int seg;
		float t;
		Vector3 p0, p1, p2, p3;
		if (!Locate(tf, out seg, out t, out p0, out p1, out p2, out p3)) return ControlPointCount == 1 ? controlPoints[0].transform.position : transform.position;
		float t2 = t * t, t3 = t2 * t;
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
	}

	public override Vector3 InterpolateUserValue(float tf, int index) {
		int seg;
		float t;
		Vector3 p0, p1, p2, p3;
		if (!Locate(tf, out seg, out t, out p0, out p1, out p2, out p3)) return ControlPointCount == 1 ? UserValue(controlPoints[0], index) : Vector3.zero;
		return Vector3.Lerp(UserValue(controlPoints[seg], index), UserValue(controlPoints[seg + 1], index), t);
	}

	// The rotation looking along the spline's tangent, with the control points' up vectors blended.
	public override Quaternion GetOrientationFast(float tf) {
		int seg;
		float t;
		Vector3 p0, p1, p2, p3;
		if (!Locate(tf, out seg, out t, out p0, out p1, out p2, out p3)) return ControlPointCount == 1 ? controlPoints[0].transform.rotation : transform.rotation;
		Vector3 tangent = 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * t + 3f * (3f * p1 - p0 - 3f * p2 + p3) * (t * t));
		if (tangent.sqrMagnitude < 1e-10f) tangent = p2 - p1;
		if (tangent.sqrMagnitude < 1e-10f) return controlPoints[seg].transform.rotation;
		Vector3 up = Vector3.Lerp(controlPoints[seg].transform.up, controlPoints[seg + 1].transform.up, t);
		return Quaternion.LookRotation(tangent, up);
	}

	// The segment holding tf, the local t in it and the four Catmull-Rom points (the ends repeated); false with fewer than two points.
	bool Locate(float tf, out int seg, out float t, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3) {
		List<CurvySplineSegment> cps = ControlPoints;
		int n = cps.Count;
		seg = 0;
		t = 0f;
		p0 = p1 = p2 = p3 = Vector3.zero;
		if (n < 2) return false;
		float f = Mathf.Clamp01(tf) * (n - 1);
		seg = Mathf.Min(Mathf.FloorToInt(f), n - 2);
		t = f - seg;
		p0 = cps[Mathf.Max(seg - 1, 0)].transform.position;
		p1 = cps[seg].transform.position;
		p2 = cps[seg + 1].transform.position;
		p3 = cps[Mathf.Min(seg + 2, n - 1)].transform.position;
		return true;
	}

	static Vector3 UserValue(CurvySplineSegment cp, int index) {
		return cp.UserValues != null && index >= 0 && index < cp.UserValues.Length ? cp.UserValues[index] : Vector3.zero;
	}
}
