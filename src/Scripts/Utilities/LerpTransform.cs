/*
 * Animates this object from src's pose to dst's pose over duration seconds, using poses
 * snapshotted by StartLerp before it starts the coroutine.
 */
using UnityEngine;
using System.Collections;

public class LerpTransform : MonoBehaviour {

	public Transform src;
	public Transform dst;
	public float duration = 1f;
	public bool smooth = false;

	private Vector3 pos0;
	private Quaternion rot0;
	private Vector3 pos1;
	private Quaternion rot1;

	void StartLerp() {

		pos0 = src.transform.position;
		rot0 = src.transform.rotation;
		pos1 = dst.transform.position;
		rot1 = dst.transform.rotation;

		StartCoroutine(Animate());

	}

	IEnumerator Animate () {

		// http://forum.unity3d.com/threads/tweening-with-transform-eulerangles.106725/#post-703953

		var t = 0f;
		while (t < duration) {
			var v = t / duration;
			// With smooth set, duration 2 and t 0.5 give v 0.25, which eases to 0.15625.
			v = smooth ? Mathf.SmoothStep(0f, 1f, v) : v;
			var p = Vector3.Lerp (pos0, pos1, v);
			var q = Quaternion.Slerp (rot0, rot1, v);
			transform.position = p;
			transform.rotation = q;
			yield return null;
			t += Time.deltaTime;
		}

		// The loop ends before v reaches 1, so the exact end pose is applied here.
		transform.position = pos1;
		transform.rotation = rot1;
	}

}
