/*
 * Fades two loop AudioSources in as soon as it starts (loop1 over 0.25 s, loop2 over 3 s) and
 * survives scene loads. Loading a scene whose name contains "Slitscan" resets the timer and fades
 * both out over 10 s, after which the object destroys itself.
 */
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
			float loop1Volume = Mathf.Clamp01(t / 0.25f);
			float loop2Volume = Mathf.Clamp01(t / 3f);
			if (fadeOut)
			{
				loop1Volume = 1f - Mathf.Clamp01(t / 10f);
				loop2Volume = loop1Volume;
				if (loop1Volume <= 0f)
				{
					loop = false;
				}
			}
			if ((bool)loop1)
			{
				loop1.volume = loop1Volume;
			}
			if ((bool)loop2)
			{
				loop2.volume = loop2Volume;
			}
			yield return null;
			// t grows after the yield, so the first frame uses t = 0.
			t += Time.deltaTime;
		}
		Object.Destroy(base.gameObject);
	}
}
