using UnityEngine;

public class AirlockOuterDoor : MonoBehaviour
{
	public DoorInteraction doorInteraction;
	public Animation doorAnimation;
	public string openStateName = "Open";
	public AmbientSoundAreaTitan titanAmbience;
	public Transform outsideBorder;

	private AnimationState openState;
	private float titanAmbVolume = 1;
	private bool doorAnimationWasPlaying;

	void Awake ()
	{
		openState = doorAnimation[openStateName];
	}

	private void Start ()
	{
		// Get the titan ambience volume
		float titanVolume = 0;
		if (Singleton<AudioConfig>.instance != null && Singleton<AudioConfig>.instance.titanAmbGroup != null) {
			Singleton<AudioConfig>.instance.titanAmbGroup.audioMixer.GetFloat ("TitanVolume", out titanVolume);
		}
		titanAmbVolume = titanVolume;

		Singleton<AudioConfig>.instance.titanAmbGroup.audioMixer.GetFloat ("TitanVolume", out titanVolume);
	}

	private void Update ()
	{
		if (Player.playLandingPodSounds) // ugly
			return;

		// Determine current listener position and if it's located behind the door
		Vector3 listenerPosition = Player.instance.GetAudioListener ().transform.position;
		bool behindDoor = Vector3.Dot (doorAnimation.transform.position - listenerPosition, outsideBorder.transform.forward) > 0;

		// Calculate titan ambience volume depending on the distance of the listener from the border between inside and outside
		float listenerDistance = Vector3.Distance (listenerPosition, outsideBorder.position);
		float titanAmbBaseVolume = behindDoor
			? 0.85f
			: 0.85f + 0.15f * (Mathf.Clamp (listenerDistance, 0f, 20f) / 20f);

		// Sync door opening level with titan ambience volume
		if (doorAnimation.isPlaying) {
			bool doorInOpenState = openState.speed > 0;
			float debugD = openState.time / openState.length;

			if (behindDoor && !doorInOpenState) { // We will hear nothing once the door is open
				Singleton<AudioConfig>.instance.titanAmbGroup.audioMixer.SetFloat ("TitanVolume", ToMixerVol (titanAmbBaseVolume * debugD));
			}

			doorAnimationWasPlaying = true;
		}
		else {
			if (doorAnimationWasPlaying) {
				if (doorInteraction.closed) {

					// We just animated the door to the closed position. Stop the titan sound if 
					// we are on the other side.

					if (behindDoor) {
						titanAmbience.Stop ();
					}

				}
			}
			else {
				Singleton<AudioConfig>.instance.titanAmbGroup.audioMixer.SetFloat ("TitanVolume", ToMixerVol (titanAmbBaseVolume));
			}

			doorAnimationWasPlaying = false;
		}
	}

	private float ToMixerVol (float v)
	{
		return -80 + (80 + titanAmbVolume) * v;
	}
}
