/*
 * When the application regains focus, refreshes the global settings of the scene's ReliefTerrain,
 * if one exists.
 */
using UnityEngine;

public class GameController : SingletonPersistent<GameController>
{
	void OnApplicationFocus(bool focus)
	{
		if(focus)
		{
			ReliefTerrain terrain = GameObject.FindObjectOfType<ReliefTerrain>();
			if(terrain != null)
			{
                terrain.globalSettingsHolder.RefreshAll();
            }
		}
	}

}
