/*
 * Starts the outdoor music trigger on request, or logs an error when none is assigned.
 */
using UnityEngine;

public class Outdoor : Singleton<Outdoor>
{
	public MusicTrigger	outdoorMusic;
	
	public void PlayOutdoorMusic()
	{
		if (outdoorMusic != null)
		{
			outdoorMusic.TriggerNow();
		}
		else
		{
			Debug.LogError("Couldn't find outdoor music");
		}
	}
}
