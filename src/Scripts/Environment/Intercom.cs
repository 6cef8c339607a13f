/*
 * Lights each registered intercom button in step with its material colour animation, scales any
 * playing channel sound by a volume knob, and plays a noise clip when Transmit is called. Channel
 * buttons route through PlayChannel, which stops whatever sound is currently playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class Intercom : MonoBehaviour
{
	private Sound.SoundRef currentSound;
	public GameObject[] buttons;
	public float soundVolume = 0.2f;
	public GameObject soundSource;
	public LeverInteraction volumeKnob;

	private struct ButtonAnimator
	{
		public AnimateMaterialColor colorAnimator;
		public Light light;
	}

	private List<ButtonAnimator> buttonAnimators = new List<ButtonAnimator>();

	void Update()
	{
		foreach (ButtonAnimator animator in buttonAnimators)
		{
			// Light intensity is twice the animation phase, so phase 0.5 gives intensity 1.
			animator.light.intensity = animator.colorAnimator.GetAnimationPhase() * 2;
		}

		if (currentSound != null && currentSound.IsPlaying())
			currentSound.SetVolume(soundVolume * volumeKnob.GetCompletionPercentage());
	}


	void OnEnable()
	{
		if (currentSound != null && currentSound.IsPlaying())
		{
			// Update overwrites this with the knob-scaled volume on the next frame while the sound
			// plays.
			currentSound.SetVolume(1f);
		}
	}

	void OnDisable()
	{
		if (currentSound != null && currentSound.IsPlaying())
		{
			currentSound.SetVolume(0f);
		}
	}

	void PlayChannel(int channel)
	{
		if (currentSound != null && currentSound.IsPlaying())
			currentSound.Stop();
	}

	#region public functions
	public void PlayChannel1()
	{
		PlayChannel(1);
	}
	public void PlayChannel2()
	{
		PlayChannel(2);
	}
	public void PlayChannel3()
	{
		PlayChannel(3);
	}
	public void PlayChannel4()
	{
		PlayChannel(4);
	}
	public void PlayChannel5()
	{
		PlayChannel(5);
	}
	public void PlayChannel6()
	{
		PlayChannel(6);
	}
	#endregion

	Sound.SoundRef beepSound;
	IEnumerator PlayBeep()
	{
		beepSound = Sound.PlaySound("intercom_noise", gameObject, soundVolume);
		// The coroutine waits for one clip length and then stops the noise.
		yield return new WaitForSeconds(beepSound.GetClipLength());
		beepSound.Stop();
	}

	public void Transmit()
	{
		// Transmitting again while the noise plays is ignored, so beeps never overlap.
		if ( beepSound == null || !beepSound.IsPlaying() )
			StartCoroutine(PlayBeep());
	}
}
