using UnityEngine;

public class LandingPodTest : MonoBehaviour 
{
	public GameObject oldModel;
	public GameObject newModel;

	// Use this for initialization
	void Start () 
	{
		oldModel.SetActive(false);
		newModel.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (Input.GetKeyDown(KeyCode.Space))
		{
			bool modelActive = newModel.activeSelf;
			oldModel.SetActive( modelActive );
			newModel.SetActive( !modelActive );
		}
	}
}
