/*
 * Message handlers record which of three voiceovers has started, and each later one stops the
 * earlier ones. When the third finishes, the base explosion trigger fires with no delay.
 */
using UnityEngine;
using System.Collections;

public class OutdoorPA : MonoBehaviour
{
	public enum State
	{
		START,
		VO_1,
		VO_2,
		VO_3,
		FINISHED
	}
	
	public Sound voiceover1;
	public Sound voiceover2;
	public Sound voiceover3;
	
	public TriggerBase baseExplosionTrigger;
	
	State state = State.START;
	
	void Update()
	{
		// This only runs after the third voiceover starts, and moving to FINISHED stops the
		// trigger from firing twice.
		if (state == State.VO_3 && !voiceover3.IsPlaying())
		{
			baseExplosionTrigger.delay = 0.0f;
			baseExplosionTrigger.LaunchTriggerEnterNow();
			
			state = State.FINISHED;
		}
	}
	
	void VoiceOver1Started()
	{
		state = State.VO_1;
	}
	
	void VoiceOver2Started()
	{
		state = State.VO_2;
		if (voiceover1.IsPlaying())
		{
			voiceover1.Stop();
		}
	}
	
	void VoiceOver3Started()
	{
		state = State.VO_3;
		if (voiceover1.IsPlaying())
		{
			voiceover1.Stop();
		}
		
		if (voiceover2.IsPlaying())
		{
			voiceover2.Stop();
		}
	}
	
	void BaseExplosionStarted()
	{
		if (voiceover1.IsPlaying())
		{
			voiceover1.Stop();
		}
		
		if (voiceover2.IsPlaying())
		{
			voiceover2.Stop();
		}
		
		// If the explosion starts before the third clip's playback position reaches 16, that clip
		// is cut and a follow-up line plays one second later.
		if (voiceover3.IsPlaying() && voiceover3.GetSoundRef().GetPlaybackPos() < 16)
		{
			StartCoroutine(StopVO3AndPlayBaseExplosionPart());
		}
	}
	
	IEnumerator StopVO3AndPlayBaseExplosionPart()
	{
		VoiceOverManager.instance.Stop();
		yield return new WaitForSeconds(1.0f);
		VoiceOverManager.instance.PlayVoiceOver("vo_tutorial3b", voiceover3.gameObject);
	}
}
