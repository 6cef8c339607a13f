/*
 * Drives analog clock hands from the dimension manager's time. Each whole second that passes
 * advances the stored second, animates the second hand with a springy coroutine, carries into
 * minutes and hours, and plays a tick. A dimension change snaps all hands to the new time through
 * SetTime. The hour hand is recomputed every frame from the stored fields.
 */
using UnityEngine;
using System.Collections;

public class WallClock : MonoBehaviour {

	public Transform hourPointer;
	public Transform minutePointer;
	public Transform secondPointer;

	public int hour;
	public int minute;
	public int second;

	float time;

	[Range(0.0f, 1.0f)]
	public float pointerAnimationDuration = 0.25f;
	[Range(0.0f, 1.0f)]
	public float stiffness = 0.2f;
	public float springPower = 0.1f;
	public float springFrequency = 10f;

	Room parentRoom;

	void Start () {
		if (Singleton<DimensionManager>.instance != null)
		{
			Singleton<DimensionManager>.instance.AddDimensionChangeCallback(delegate (DimensionManager.Dimension dimension)
			{
				SetTime(Singleton<DimensionManager>.instance.GetTime());
			});
		}
		parentRoom = GetComponentInParent<Room>();
	}

	IEnumerator Animate(Transform tf, float from, float to)
	{
		float transition = stiffness;
		float duration = pointerAnimationDuration;
		// For the first stiffness share of the duration the hand moves linearly. For the rest it
		// oscillates around the target, and the swing shrinks as the phase grows. With the
		// defaults, the linear part is the first 0.05 of 0.25 seconds.
		for (float t = 0; t < duration; t += Time.deltaTime)
		{
			float pos = from;
			if (t < duration * transition)
			{
				float phase = t / (duration * transition);
				pos = Mathf.Lerp(from, to, phase);
			}
			else
			{
				float phase = t / (duration - duration * transition);
				pos = to + springPower * (1.0f - phase) * Mathf.Cos(phase * springFrequency);
			}
			SetPosition(tf, pos);
			yield return null;
		}
		SetPosition(tf, to);
	}

	// Update is called once per frame
	void Update () {

		if (Singleton<DimensionManager>.instance == null)
			return;

		float prevTime = time;
		time = Singleton<DimensionManager>.instance.GetTime();
		// Counts the whole-second boundaries crossed. For example, 59.9 to 60.1 gives 1 even
		// though only 0.2 seconds passed.
		int deltaTime = ((int)(time) - (int)prevTime);

		if (deltaTime != 0)
		{
			int prevSecond = this.second;
			this.second += deltaTime;
			// Angles can reach 360 or more, and SetPosition wraps them.
			StartCoroutine(Animate(secondPointer, prevSecond * 360.0f / 60, this.second * 360.0f / 60));
			
			if (this.second >= 60)
			{
				int prevMinute = this.minute;
				this.minute += this.second / 60;
				if (this.minute >= 60)
				{
					this.hour += this.minute / 60;
					this.hour %= 24;
				}
				this.minute %= 60;
				this.second %= 60;
				StartCoroutine(Animate(minutePointer, prevMinute * 360.0f / 60, this.minute * 360.0f / 60));
				
			}

			if (parentRoom != null && parentRoom.IsActive())
			{
				if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT)
				{
					Sound.PlaySoundDelayed("wall_clock_tick", Random.value * 0.05f, gameObject);
				}
				else
				{
					Sound.PlaySoundDelayed("wall_clock_broken", Random.value * 0.05f, gameObject);
				}
			}

		}

		// Hour pointer is actually a little bit jittery, but what the hey...
		float hp = (this.hour % 12) * 360.0f / 12.0f;
		// Example: 3:30:00 gives 90 + 15 = 105 degrees.
		hp += (this.minute % 60) * (360.0f / 60.0f) / 12.0f;
		hp += (this.second % 60) * (360.0f / 60.0f) / 12.0f / 60.0f;
		SetPosition(hourPointer, hp);

	}

	void SetTime(float time)
	{
		// Storing time here means the next Update measures its second difference from this value
		// rather than from the old time.
		this.time = time;
		// Example: 3725 seconds gives hour 1, minute 2, second 5.
		this.hour = (int)((time / 60.0f / 60.0f) % 24.0f);
		this.minute = (int)((time / 60.0f) % 60.0f);
		this.second = (int)((time) % 60.0f);
		SetPosition(hourPointer, (this.hour % 12) * 360.0f / 12.0f);
		SetPosition(minutePointer, (this.minute % 60) * 360.0f / 60.0f);
		SetPosition(secondPointer, (this.second % 60) * 360.0f / 60.0f);
	}

	void SetPosition(Transform tf, float pos)
	{
		tf.localEulerAngles = new Vector3(0.0f, 0.0f, pos % 360);
	}

}
