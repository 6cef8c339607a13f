// Replacement of Curvy: a control point of a spline (a child object of the CurvySpline), with its user values.
using UnityEngine;

public class CurvySplineSegment : MonoBehaviour {
	public Vector3[] UserValues = new Vector3[0];
}
