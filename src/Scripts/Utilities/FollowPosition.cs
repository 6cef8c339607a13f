/*
 * Each LateUpdate moves this object toward the target's position plus an offset, optionally
 * smoothed; in edit mode it only moves if followInEditor is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FollowPosition : MonoBehaviour {

	public GameObject target;

	public bool offsetIsLocal;
	public bool keepStartOffset;
	public bool followInEditor;
	public Vector3 offset = Vector3.zero;
	[Range(0f, 1f)]
	public float smoothness;

	public bool defaultToPlayer;

	void Start() {
		if (Application.isPlaying) {
			if (target == null && defaultToPlayer) {
				if (Player.instance != null) {
					target = Player.instance.gameObject;
				} else {
					Debug.LogError("FollowPosition was unable to attach to Player because Player.instance is null.");
					enabled = false;
				}
			}
			if (keepStartOffset) {
				if (target != null) {
					offset = transform.position - target.transform.position;
				}
			}
		}
	}

	void LateUpdate() {
		if (followInEditor || Application.isPlaying) {
			if (target != null) {
				// A local offset is rotated and scaled by this object's own transform.
				Vector3 o = offsetIsLocal ? transform.TransformPoint(offset) - transform.position : offset;
				// The factor is 1 - smoothness: 0 snaps to the target, and 0.75 covers a quarter
				// of the remaining gap per frame.
				transform.position = Vector3.Lerp(transform.position, target.transform.position + o, Mathf.Clamp01(1f - smoothness));
			}
		}
	}

}
