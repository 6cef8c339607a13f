/*
 * Slides doorObject 6 units up to open and back down to close over 0.6 s when PlayerInteraction is
 * called, eased with SmoothStep.
 */
using UnityEngine;

public class Doorway : MonoBehaviour
{

	public GameObject doorObject;
	private Vector3 doorClosedPos;
	private Vector3 doorOpenPos;
	private bool open;
	private float animationTimer;
	private const float OPENCLOSETIME = 0.6f;

	private void Start()
	{
		if (doorObject != null)
		{
			doorClosedPos = doorObject.transform.position;
			doorOpenPos = doorClosedPos + Vector3.up * 6f;
		}
	}

	public void PlayerInteraction()
	{
		// Interactions during a move are ignored.
		if (animationTimer <= 0f)
		{
			open = !open;
			animationTimer = OPENCLOSETIME;
		}
	}

	private void Update()
	{
		if (animationTimer > 0f)
		{
			// Progress runs from 0 to 1 as the timer falls; for example, 0.3 s left gives 0.5.
			float num = Mathf.SmoothStep(0f, 1f, 1f - animationTimer / OPENCLOSETIME);
			if (open)
			{
				doorObject.transform.position = doorClosedPos + (doorOpenPos - doorClosedPos) * num;
			}
			else
			{
				doorObject.transform.position = doorOpenPos + (doorClosedPos - doorOpenPos) * num;
			}
			animationTimer -= Time.deltaTime;
			// Sets the exact end position, since the last frame's progress stops short of 1.
			if (animationTimer <= 0f)
			{
				if (open)
				{
					doorObject.transform.position = doorOpenPos;
				}
				else
				{
					doorObject.transform.position = doorClosedPos;
				}
			}
		}
	}
}
