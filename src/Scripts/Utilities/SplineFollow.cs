/*
 * Places the object on a spline at splinePosition. Setting the property samples the point and
 * orientation, adds an optional Euler offset from user value 0, and stores the result as targets.
 * The first placement snaps the transform there, and after that Update eases toward the targets in
 * steps of 1/450 seconds. oculusYAlwaysUp keeps only the yaw when the player is not in screen
 * camera mode.
 */
using UnityEngine;

public class SplineFollow : MonoBehaviour {

	private Vector3 pos = Vector3.zero;
	private Quaternion rot = Quaternion.identity;
	public bool doSmoothing = true;
	public CurvySplineBase spline;
	private float _splinePosition;

	public bool callCopyTransform;
	CopyTransform ct;

	bool doSmooth = false;

	public bool oculusYAlwaysUp = false;

	public float splinePosition {
		get {
			return _splinePosition;
		}
		set {
			_splinePosition = value;
			DoUpdate();
		}

	}

	private void DoUpdate() {

		if (spline != null) {

			float sp = splinePosition;

			Vector3 splinePoint = spline.Interpolate(sp);
			Quaternion orientation = spline.GetOrientationFast(sp);

			Vector3 rotationOffset = spline.InterpolateUserValue(sp, 0);
			if (rotationOffset.sqrMagnitude > 0) {
				orientation = orientation * Quaternion.Euler(rotationOffset);
			}

			pos = splinePoint;
			rot = orientation;

			// Snaps instead of easing on the first placement, in edit mode, or when smoothing is
			// off.
			if (!doSmooth || !Application.isPlaying || !doSmoothing) {

				transform.position = pos;

				if (oculusYAlwaysUp && Player.instance != null && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
					transform.rotation = GetOculusRotation(rot);
				} else {
					transform.rotation = rot;
				}

				doSmooth = true;
			}

			if(callCopyTransform) {
				if(ct == null) {
					ct = GetComponent<CopyTransform>();
				}
				if(ct != null) {
					ct.Copy();
				}
			}
		}
	}

	float tc = 0;
	void Update() {
		if (doSmoothing) {
			// The fixed step rate keeps the easing independent of frame rate. At 60 fps about 7.5
			// steps run per frame, and the leftover time carries over in tc.
			float step = (1f / 450f);
			tc += Time.deltaTime;
			while (tc >= step) {
				float angDist = Quaternion.Angle(transform.rotation, rot) / 360f;
				transform.position = Vector3.Lerp(transform.position, pos, 0.25f);
				if (oculusYAlwaysUp && Player.instance != null && Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA) {
					transform.rotation = GetOculusRotation(rot);
				} else {
					transform.rotation = Quaternion.Slerp(transform.rotation, rot, 0.5f * Mathf.Clamp01(angDist));
				}
				tc -= step;
			}
		}
	}

	Quaternion GetOculusRotation(Quaternion r) {
		Vector3 euler = r.eulerAngles;
		euler.x = 0;
		euler.z = 0;
		return Quaternion.Euler(euler);
	}

	void ChangeSpline(string splineGameObject) {
		GameObject go = GameObject.Find(splineGameObject);
		if (go != null) {
			CurvySpline s = go.GetComponent<CurvySpline>();
			if (s != null) {
				spline = s;
			}
		}
	}
}
