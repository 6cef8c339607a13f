/*
 * Plays a named legacy animation state forward or backward at a chosen speed, and starts any
 * AnimationSound on the same object with it.
 */
using UnityEngine;

public class AnimationManager {
	public static void PlayAnimation(Animation anim, string state, bool reverse = false, float speedMultiplier = 1f) {
		AnimationState animState = anim [state];
		
		if (reverse) {
			animState.speed = -1f * speedMultiplier;
			animState.normalizedTime = 1f;
		} 
		else {
			animState.speed = 1f * speedMultiplier;
			animState.normalizedTime = 0f;
		}

		AnimationSound animSound = anim.GetComponent<AnimationSound> ();
		if(animSound != null)
		{
			// A sound that is still playing fades out over half a second while a new one starts.
			if(animSound.IsPlaying())
			{
				animSound.GetSoundRef().Fadeout(0.5f);
				Sound.PlaySound(animSound);
			}
			else
			{	
				animSound.Play();			
			}
		}
		anim.Play (state);
	}
}
