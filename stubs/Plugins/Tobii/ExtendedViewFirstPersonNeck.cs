// Stand-in of Tobii's ExtendedViewFirstPersonNeck: with no gaze the camera is never turned, so its transform is the one without extended view.
using UnityEngine;

public class ExtendedViewFirstPersonNeck : MonoBehaviour {
	public Transform CameraTransformWithoutExtendedView {
		get { return transform; }
	}
}
