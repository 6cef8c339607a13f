/*
 * Keeps a separate TextMesh object that shows the given text, placed in the main camera's view and
 * turned with the camera, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PolaroidDateText : MonoBehaviour {
	public string text = string.Empty;
	
	public float size = 0.01f;
	public Vector3 pos = new Vector3(0,1.0f,0.25f);
	public Vector3 rot = new Vector3(0,90,0);
	GameObject textGO;
	TextMesh tm;
	
	void Start()
	{
		textGO = new GameObject();
		textGO.name = "PolaroidDateText";
		tm = textGO.AddComponent<TextMesh>();
	}
	
	void Update () {
		if(tm != null && textGO != null)
		{
		tm.text = text;
		tm.characterSize = size; 
		Vector3 position = pos;
		// x and y of pos run from 0 to 1 across the view, and z is the distance in front of the
		// camera.
		textGO.transform.position = Camera.main.ViewportToWorldPoint(position);
		textGO.transform.rotation = Camera.main.transform.rotation * Quaternion.Euler(rot);
		}
		else
		{
			textGO = GameObject.Find("PolaroidDateText");
			tm = textGO.GetComponent<TextMesh>();
		}
	}
}
