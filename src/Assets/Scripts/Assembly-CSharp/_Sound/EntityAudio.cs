using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class EntityAudio : MonoBehaviour
{
	public AudioSource music;

	public AudioSource loop1;

	public AudioSource loop2;

	private float t;

	private bool fadeOut;

	private void Awake()
	{
		SceneManager.sceneLoaded += SceneManager_sceneLoaded;
		Object.DontDestroyOnLoad(base.gameObject);
	}

	private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		if (arg0.name.Contains("Slitscan"))
		{
			t = 0f;
			fadeOut = true;
		}
	}

	private IEnumerator Start()
	{
		bool loop = true;
		while (loop)
		{
			float num = Mathf.Clamp01(t / 0.25f);
			float num2 = Mathf.Clamp01(t / 3f);
			if (fadeOut)
			{
				num = 1f - Mathf.Clamp01(t / 10f);
				num2 = num;
				if (num <= 0f)
				{
					loop = false;
				}
			}
			if ((bool)loop1)
			{
				loop1.volume = num;
			}
			if ((bool)loop2)
			{
				loop2.volume = num2;
			}
			yield return null;
			t += Time.deltaTime;
		}
		Object.Destroy(base.gameObject);
	}
}
