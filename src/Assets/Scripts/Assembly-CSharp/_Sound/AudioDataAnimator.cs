/*
 * Eases a smoothed loudness value toward the level measured in OnAudioFilterRead and passes it
 * each frame to Animate, which subclasses override.
 */
using UnityEngine;

public class AudioDataAnimator : MonoBehaviour
{
	private float currentIntensity;

	private float targetIntensity;

	public float reactionSpeed = 100f;

	public float GetCurrentIntensity()
	{
		return currentIntensity;
	}

	protected virtual void Animate(float intensity)
	{
	}

	private void Update()
	{
		currentIntensity = Mathf.MoveTowards(currentIntensity, targetIntensity, reactionSpeed * Time.deltaTime);
		Animate(currentIntensity);
	}

	private void OnAudioFilterRead(float[] data, int channels)
	{
		float num = 0f;
		for (int i = 0; i < data.Length; i++)
		{
			num += Mathf.Abs(data[i]);
		}
		// Mean absolute sample over all interleaved channels; silence gives 0.
		targetIntensity = num / data.Length;
	}
}
