/*
 * After the parent Room reports active, this waits a random delay, toggles the listed objects a
 * random number of times with random phase lengths, and then repeats. Particle systems have their
 * emission switched instead of being deactivated, and optional sounds play per object on each
 * change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using MFAudio;

public class ObjectFlickerer : MonoBehaviour
{
	[Serializable]
	public class Delay
	{
        public float min;
        public float random;
        public float pow = 1;
	}

	public Delay initial;
	public Delay iterationCount;
	public Delay iterationPhase;
	public string enabledSound, disabledSound;

	public List<GameObject> objectList = new List<GameObject>();

	private bool running;

	void OnEnable()
	{
		if(running)
			return;

		if(objectList != null && objectList.Count > 0)
        	StartCoroutine(Animator());
	}

	void OnDisable()
	{
		running = false;
	}

	IEnumerator Animator()
	{
		Room room = Utils.GetComponentFromParent<Room>(transform);
		while(room != null && !room.IsActive())
			yield return null;

		running = true;

		while(true)
		{
			Set(false);
			yield return new WaitForSeconds(GetDelay(initial));

			bool enabled = true;

			// The count is truncated and the loop runs count+1 times, so 2.7 gives three toggles:
			// on, off, on.
			for(int i = (int)GetDelay(iterationCount); i >= 0; i--)
			{
				Set(enabled);
				yield return new WaitForSeconds(GetDelay(iterationPhase));
				enabled = !enabled;
			}
		}
	}

	void Set(bool enabled)
	{
		foreach(GameObject go in objectList)
		{
            ParticleSystem ps = go.GetComponent<ParticleSystem>();
            if (ps != null)
                ps.enableEmission = enabled;
			else
				go.SetActive(enabled);

			if(enabled && enabledSound != null && enabledSound.Length > 0)
				Sound.PlaySound(enabledSound, go);
			else if(!enabled && disabledSound != null && disabledSound.Length > 0)
				Sound.PlaySound(disabledSound, go);
		}
	}

    float GetDelay( Delay delay )
    {
        // A pow above 1 skews the result toward min; with min 1, random 4, pow 2 and a value of
        // 0.5, the result is 1 + 0.25*4 = 2.
        return delay.min + Mathf.Pow(UnityEngine.Random.value, delay.pow) * delay.random;
    }
}
