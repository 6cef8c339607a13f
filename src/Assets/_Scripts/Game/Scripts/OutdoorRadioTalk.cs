/*
 * Plays a chain of four radio voice lines as a state machine: each PlayOutdoorVO method advances
 * only from the previous state, stopping any line still playing. Once the fourth line is reached,
 * Update waits for it to end and then fires baseExplosionTrigger at once; if the base has already
 * exploded, it fades the line out and clears subtitles instead. Both paths end in FINISHED.
 * isActive and state are saved and restored, and SetActive mirrors isActive onto every child
 * object.
 */
using UnityEngine;
using System.Collections.Generic;

public class OutdoorRadioTalk : Singleton<OutdoorRadioTalk>, IPersistent
{
	/// <summary>
	/// Saved as its integer value, so reordering these members changes what existing saves load as.
	/// </summary>
	public enum State
	{
		START,
		VO_1,
		VO_2,
		VO_3,
		VO_4,
		FINISHED
	}
	
	public TriggerBase baseExplosionTrigger;
	
	State state = State.START;
	Sound.SoundRef currentVO;
	
	bool isActive = false;
	
	public void InitPersistent()
	{
		SetActive(isActive);
		
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	
	void Update()
	{
		if (isActive && state == State.VO_4)
		{
			if (BaseExplosion.instance.HasExploded())
			{
				if (currentVO != null && currentVO.IsPlaying())
				{
					currentVO.Fadeout(0.5f);
					Player.instance.GetCurrentSubtitles().Clear();
				}
				state = State.FINISHED;
			}
			else if (currentVO == null || !currentVO.IsPlaying())
			{
				// Zero delay so the explosion fires immediately rather than after the trigger's
				// usual wait.
				baseExplosionTrigger.delay = 0.0f;
				baseExplosionTrigger.LaunchTriggerEnterNow();
				state = State.FINISHED;
			}
		}
	}
	
	void PlayOutdoorVO1()
	{
		// The first line does not require isActive; while active it waits for the comm station's
		// power.
		if ( !CommStation.instance.powerOn && isActive)
			return;

		if (state == State.START)
		{
			state = State.VO_1;
			currentVO = VoiceOverManager.instance.PlayVoiceOver("vo_tutorial1", Player.instance.radioAudioPos, isAISpeech:true);
		}
	}
	
	void PlayOutdoorVO2()
	{
		if (state == State.VO_1 && isActive)
		{
			state = State.VO_2;
			if (currentVO != null && currentVO.IsPlaying())
			{
				currentVO.Stop();
			}
			currentVO = VoiceOverManager.instance.PlayVoiceOver("vo_tutorial2", Player.instance.radioAudioPos, isAISpeech:true);
		}
	}
	
	void PlayOutdoorVO3()
	{
		if (state == State.VO_2 && isActive)
		{
			state = State.VO_3;
			if (currentVO != null && currentVO.IsPlaying())
			{
				currentVO.Stop();
			}
			currentVO = VoiceOverManager.instance.PlayVoiceOver("vo_tutorial3", Player.instance.radioAudioPos, isAISpeech:true);
		}
	}

	void PlayOutdoorVO4()
	{
		if (state == State.VO_3 && isActive)
		{
			state = State.VO_4;
			if (currentVO != null && currentVO.IsPlaying())
			{
				currentVO.Stop();
			}
			currentVO = VoiceOverManager.instance.PlayVoiceOver("vo_tutorial3b", Player.instance.radioAudioPos, isAISpeech:true);
		}
	}

	public void SetActive(bool active)
	{
		isActive = active;
		for (int i=0 ; i<transform.childCount ; i++)
		{
			transform.GetChild(i).gameObject.SetActive(isActive);
		}
	}
	
	public string GetUniqueID()
	{
		return "outdoorradiotalk";
	}
	
	public Dictionary<string,string> GetSaveData()
	{
		Dictionary<string,string> data = new Dictionary<string, string>();
		
		SaveManager.SavePersistentBool(isActive, "isActive", ref data);
		SaveManager.SavePersistentInt((int)state, "state", ref data);
		
		return data;
	}
	
	public void Load(Dictionary<string,string> data)
	{
		isActive = SaveManager.LoadPersistentBool("isActive", ref data);
		// Restores the integer written by GetSaveData back to the enum before children are
		// toggled.
		state = (State)SaveManager.LoadPersistentInt("state", ref data);
		SetActive(isActive);
	}
	
	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}
	
}
