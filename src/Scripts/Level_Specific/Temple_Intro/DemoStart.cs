/*
 * Holds the player still behind a dark sphere and an info panel until "Use" is pressed, then fades
 * both away and gives control back. The only saved state is the used flag, stored under the key
 * "used" through the persistent-object methods that SaveManager calls. Loading an unused state
 * rebuilds the overlay and turns the player toward this object, while loading a used state hides
 * it at once. End reloads the current scene and Home loads the last save.
 */
using UnityEngine;
using System.Collections;

public class DemoStart : MonoBehaviour, IPersistent
{
	public Transform infoQuad;
	public Renderer darkSphere;

	/// <summary>
	/// Set by Use and restored by Load; while true, the "Use" button is ignored.
	/// </summary>
	bool used = false;
	float fadeSpeed = 1.0f;

	public string GetUniqueID()
	{
		return "demostart";
	}

	public System.Collections.Generic.Dictionary<string, string> GetSaveData()
	{
		var data = new System.Collections.Generic.Dictionary<string, string>();

		SaveManager.SavePersistentBool(used, "used", ref data);

		return data;
	}

	public void Load(System.Collections.Generic.Dictionary<string, string> data)
	{
		used = SaveManager.LoadPersistentBool("used", ref data);
		if (!used)
		{
			Reset();
			
			Player.instance.SetControls(false);
			// The vector from the player to this object is normalized and passed as the look
			// direction, so the player faces the overlay.
			Player.instance.bodyRotator.SetLookDir((transform.position - Player.instance.transform.position).normalized);
		}
		else
		{
			// Already used: every child is hidden so the overlay does not reappear.
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		GrungeManager.instance.UpdateGrunge(0.0f);
		
		SaveManager.instance.AddPersistentObject(this);
		
			Player.instance.SetControls(false);
	}

	void Start() {
		SaveManager.instance.Save("DemoStart");
	}

	void Update()
	{
		if (!used && cInput.GetButtonDown("Use"))
			Use();
		if (Input.GetKeyDown(KeyCode.End))
			Application.LoadLevel(Application.loadedLevel);
		if (Input.GetKeyDown(KeyCode.Home))
			MainMenu.LoadLastSave();
	}

	void Use()
	{
		Player.instance.SetControls(true);

        StartCoroutine("Fadeout");
		used = true;
	}

	void Reset()
	{
		GrungeManager.instance.UpdateGrunge(0.0f);

		// A fade still running would keep overwriting colour and scale, so it is stopped before
		// alpha 0.94 and the full quad scale are set again.
		StopCoroutine("Fadeout");
		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(true);
		darkSphere.material.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, 0.94f));
		infoQuad.transform.localScale = new Vector3(2.5f, 1.25f, 1.25f);
	}

    IEnumerator Fadeout()
	{
		// t drops from 1 toward 0 at fadeSpeed per second, so with fadeSpeed 1 the fade lasts
		// about a second; at t = 0.5 the alpha is 0.47 and the quad's y scale is 0.625.
		for (float t = 1.0f; t > 0.0f; t -= Time.deltaTime * fadeSpeed)
		{
            darkSphere.material.SetColor("_Color", new Color(0.0f, 0.0f, 0.0f, Mathf.Lerp(
            0.0f, 0.94f, t)));
            infoQuad.transform.localScale = new Vector3(2.5f, Mathf.Lerp(0.0f, 1.25f, t), 1.25f);
				
			yield return 0;
		}

		for (int i = 0; i < transform.childCount; i++)
			transform.GetChild(i).gameObject.SetActive(false);

		yield return 0;
	}
}
