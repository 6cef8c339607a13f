/*
 * Shows or hides every object in objectsToHide with one call.
 */
using UnityEngine;

public class Amy : Singleton<Amy>
{
	public GameObject[] objectsToHide;
	
	public void Hide (bool hide)
	{
		foreach (GameObject g in objectsToHide)
			g.SetActive (!hide);
	}
}
