using UnityEngine;

/// <summary>
/// Unity calls Start once before the first Update; both are empty.
/// </summary>
public class HandTracking : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		
	}
	
	// Update is called once per frame
	void Update () 
	{
	}
}
