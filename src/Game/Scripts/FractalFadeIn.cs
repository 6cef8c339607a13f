/*
 * When the renderer becomes visible, plays a sound and eases the _Offset x of the material from 6
 * to 0.75 over 30 seconds, with a shrinking time step. Each render also adds a slow 0.05-rate step
 * to _MyTime.
 */
using UnityEngine;
using MFAudio;

public class FractalFadeIn : Sequence.Sequence
{
	public Material mat;

	float myTime;

	void Start()
	{
		if (mat == null && GetComponent<Renderer>() != null)
		{
			mat = GetComponent<Renderer>().material;
		}
	}

	void OnBecameVisible()
	{
		Sound.PlaySound("Space and Time", 1);
		StartCoroutine(Sequence.Sequence.Animation(30, (v) =>
		{
			if( mat != null )
			{ 
                Vector4 offset = new Vector4(
                    Mathf.SmoothStep(6, 0.75f, v)	, 0, 0, 4.87f
                    );
                mat.SetVector("_Offset", offset);
		        myTime += Time.deltaTime * (1-v);
			}
		}));
	}

	void OnWillRenderObject()
	{
		myTime += Time.deltaTime * 0.05f;
		mat.SetFloat("_MyTime", myTime);
	}
}
