/*
 * Plays a coin toss as an inventory stash animation. The target spins and hops at the start
 * position, waits while a cloth sound plays, then eases to the end position. It is done once 1.3
 * seconds have passed.
 */
using UnityEngine;

public class CoinTossAnimation : InventoryStashAnimation
{
	public Transform target;

	const float DURATION = 1.3f;
	const float FLIP_TIME = 0.5f;
	const float WAIT_TIME = 0.25f;

	float t;

	Vector3 start;
	Vector3 end;

	void Start()
	{
		t = 0;
		if(target == null)
		{
			target = transform;
		}
	}

	public override bool IsPlayedEveryTime()
	{
		return true;
	}

	public override bool IsDone()
	{
		return t >= DURATION;
	}

	public override void StartAnimation(Vector3 startPos, Vector3 endPos)
	{
		t = 0;
		start = startPos;
		end = endPos;
		Sound.PlaySound("coin_flip", gameObject, 1.0f, 1.05f);
	}

	public override void UpdateAnimation(float delta)
	{
		if(t < FLIP_TIME)
		{
			// Over 0.5 seconds, the target hops up to 0.1 at the midpoint and makes eight full
			// turns about the x axis.
			target.localPosition = start + Vector3.up * Mathf.Sin(t / FLIP_TIME * Mathf.PI) *0.1f;
			target.localEulerAngles = Vector3.right * 360f * (t / FLIP_TIME) * 8;
		} else if(t < FLIP_TIME + WAIT_TIME)
		{
			// The cloth sound fires only on the step that crosses 0.75 seconds.
			if(t + delta >= FLIP_TIME + WAIT_TIME)
			{
				Player.instance.PlayClothActionSound();
			}
		} else if(t < DURATION)
		{
			// x runs from 0 to 1 over the last 0.55 seconds. Cubing it makes the move start slowly
			// and speed up.
			float x = (t - (FLIP_TIME + WAIT_TIME)) / (DURATION - (FLIP_TIME + WAIT_TIME));
			target.localPosition = Vector3.Lerp(start, end, x * x * x);
		}
		t += delta;
	}
}
