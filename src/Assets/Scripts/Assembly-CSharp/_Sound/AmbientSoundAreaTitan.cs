/*
 * Starts the background ambience when the player is in the enclosing Room and stops it once that
 * Room goes inactive. Each detail is randomly either delayed thunder or the base detail sound.
 * Start registers the static instance and caches the parent Room that Update checks every frame.
 */
using UnityEngine;

public class AmbientSoundAreaTitan : AmbientSoundArea
{
	public string thunderDetail;

	public static AmbientSoundAreaTitan instance;

	private Room parentRoom;

	protected override void Start()
	{
		base.Start();
		instance = this;
		// In gameplay-trailer capture mode, background ambience that is already playing at startup
		// is silenced.
		if (VideoCaptureMode.currentMode == VideoCaptureMode.Mode.GAMEPLAY_TRAILER_MODE && ambientBg.IsPlaying())
		{
			Stop();
		}
		parentRoom = GetComponentInParent<Room>();
	}

	protected override void PlayDetail()
	{
		detailObject.transform.position = ambientBg.transform.position;
		// Thunder plays about half the time, delayed by 0.43 to 0.74 seconds.
		if (Random.value < 0.5f)
		{
			Sound.SoundRef soundRef = Sound.PlaySoundDelayed(thunderDetail, 0.43f + Random.value * 0.31f, detailObject, 0.5f);
			// The detail copies the background's pan level, so both sound equally spatial.
			soundRef.SetSpatialBlend(ambientBg.GetPanLevel());
		}
		else
		{
			Sound.SoundRef soundRef2 = Sound.PlaySound(detailSound, detailObject);
			soundRef2.SetSpatialBlend(ambientBg.GetPanLevel());
		}
	}

	public override void Update()
	{
		base.Update();
		// Without a parent Room, only the base class update runs.
		if (parentRoom != null)
		{
			if (!ambientBg.IsPlaying() && Player.instance.GetCurrentRoom() == parentRoom)
			{
				Play();
			}
			else if (ambientBg.IsPlaying() && !parentRoom.IsActive())
			{
				Stop();
			}
		}
	}
}
