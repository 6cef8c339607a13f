/*
 * Logs and unlocks, through SteamManager, the achievement whose name sits at the given index of
 * the inspector array; a null entry logs an error.
 */
using UnityEngine;

public class StoreIntegration : SingletonPersistent<StoreIntegration> {
	public string[] achievements;

	public void UnlockAchievement(int index)
	{
		if(achievements[index] != null)
		{
			Debug.Log("Achievement " + achievements[index] + " unlocked!");
			SteamManager.UnlockAchievement(achievements[index]);
		}
		else
		{
			Debug.LogError("Can't unlock achievement at index " + index + ". Achievement doesn't exist.");
		}
	}

	public void SaveToCloud()
	{
	}
}
