/*
 * Plays a light or heavy impact sound on collision, with volume scaled by impact speed and a
 * minimum gap between sounds.
 */
using UnityEngine;

public class CollisionSound : MonoBehaviour
{
	public string lightCollisionSound;

	public string heavyCollisionSound;

	public float velocityLimit;

	public float heavyCollisionVelocityLimit = 10f;

	public float volume = 1f;

	public float velocityToVolume = 0.5f;

	public float minTimeInterval = 0.2f;

	private float lastSoundTime;

	private void OnCollisionEnter(Collision collision)
	{
		// The timer resets only when a sound plays, so ignored hits do not extend the wait.
		if (!(Time.time - lastSoundTime > minTimeInterval))
		{
			return;
		}
		float magnitude = collision.relativeVelocity.magnitude;
		if (magnitude > velocityLimit)
		{
			string sound = lightCollisionSound;
			// Fast impacts fall back to the light sound when no heavy sound is set.
			if (magnitude > heavyCollisionVelocityLimit && heavyCollisionSound != null && heavyCollisionSound.Length > 0)
			{
				sound = heavyCollisionSound;
			}
			// With volume 1 and factor 0.5, a speed of 1.2 gives 0.6; a speed of 4 gives 2, which
			// is clamped to 1.
			Sound.PlaySound(sound, base.gameObject, Mathf.Clamp01(volume * collision.relativeVelocity.magnitude * velocityToVolume));
			lastSoundTime = Time.time;
		}
	}
}
