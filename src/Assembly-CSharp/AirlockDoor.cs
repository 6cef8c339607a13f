/*
 * Swings a hinged door open or shut by setting the joint spring's target to one of the joint's
 * angle limits. PlayerInteraction checks the animating flag and then picks a direction from
 * closed. Animate makes the rigidbody non-kinematic while the spring acts, waits for TriggerHinge,
 * then freezes the body and records the new state.
 */
using System.Collections;
using UnityEngine;

public class AirlockDoor : MonoBehaviour
{

	public HingeJoint doorObject;
	public bool closed = true;
	public bool animating;
	public float movementTime = 1f;
	public Transform hinge;
	public ParticleSystem airLeakFX;
	private Vector3 origDoorPosition;

	private void Start()
	{
		origDoorPosition = doorObject.transform.position;
	}

	public void PlayerInteraction()
	{
		if (animating)
		{
			return;
		}
		if (closed)
		{
			Open();
			if (airLeakFX != null)
			{
				airLeakFX.Clear();
				airLeakFX.Play();
			}
		}
		else
		{
			Close();
		}
	}

	public void Open()
	{
		StartCoroutine(Animate(true));
	}

	public void Close()
	{
		StartCoroutine(Animate(false));
	}

	private IEnumerator Animate(bool open)
	{
		animating = true;
		doorObject.GetComponent<Rigidbody>().isKinematic = false;

		if (!open)
		{
			yield return StartCoroutine(TriggerHinge(open));
		}

		if (open)
		{
			yield return StartCoroutine(TriggerHinge(open));
		}

		doorObject.GetComponent<Rigidbody>().isKinematic = true;
		animating = false;
		closed = !open;
	}

	private IEnumerator TriggerHinge(bool open)
	{
		JointSpring sj = doorObject.spring;
		float targetPosition;
		if (open)
		{
			JointLimits limits = doorObject.limits;
			targetPosition = limits.max;
		}
		else
		{
			targetPosition = doorObject.limits.min;
		}
		sj.targetPosition = targetPosition;
		doorObject.spring = sj;

		if (open)
		{
			// The loop ends once the angle is within 2.5 degrees of the limit. With limits.max at
			// 90 it ends past 87.5, and the further 2 s pause keeps animating set.
			while (doorObject.angle <= doorObject.limits.max - 2.5f)
			{
				yield return new WaitForFixedUpdate();
			}
		}
		else
		{
			while (doorObject.angle >= doorObject.limits.min + 2.5f)
			{
				yield return new WaitForFixedUpdate();
			}
		}

		yield return new WaitForSeconds(2f);
	}
}
