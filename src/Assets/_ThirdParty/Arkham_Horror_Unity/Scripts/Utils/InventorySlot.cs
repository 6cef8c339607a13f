/*
 * Holds one quest item on the inventory grid, scaled and rotated for display, and sinks the slot a
 * little while the player targets its item.
 */
using UnityEngine;

public class InventorySlot : MonoBehaviour
{
	public QuestItem.ID questItem;
	public Vector3 qiRotation;
	QuestItem childItem;

	Vector3 targetPos;
	Vector3 startPos;
	const float LERP_SPEED = 5f;
	const float LERP_DISTANCE = 0.05f;
	public float scale = 0.5f;
	void Start ()
	{
		// The slot is moved down 0.06 once, and that lowered spot becomes its resting position.
		startPos = (transform.localPosition -= Vector3.up * 0.06f);
	}

	public void SetChild (QuestItem qi)
	{
		childItem = qi;
		qi.transform.parent = transform;
		qi.transform.localPosition = Vector3.zero;
		qi.transform.localEulerAngles = qiRotation;
		qi.transform.localScale = Vector3.one * scale;
	}

	void Update ()
	{
		targetPos = startPos;

		if (childItem != null && childItem == Player.instance.targetedInteraction) {
			targetPos -= Vector3.up * LERP_DISTANCE;
		}

		// Easing by LERP_SPEED times deltaTime closes about 8% of the gap per frame at 60 fps, so
		// the slot settles smoothly whatever the frame rate.
		transform.localPosition = Vector3.Lerp (transform.localPosition, targetPos, LERP_SPEED*Time.deltaTime);
	}
}
