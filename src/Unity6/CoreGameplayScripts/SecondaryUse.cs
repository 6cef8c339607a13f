/*
 * Base behaviour for an item's secondary action: by default Use plays the sounds and shakes the
 * item for 0.4 s, optionally dropping a hidden object halfway through. Subclasses override Use,
 * and some clear isDefault; OnDrop cancels coroutines and clears the shaking and using flags.
 */
using UnityEngine;
using System.Collections;

public class SecondaryUse : MonoBehaviour {

	[HideInInspector]
	public float shakeTimer;
    const float SHAKE_TIME = .4f;
    const float SHAKE_AMOUNT = .01f;
	const float SHAKE_FREQ = 7.3f;

	public string sound = "cloth_move";
	public string[] extraSounds;
	private Vector3 originalLocalPosition = Vector3.zero;
	private Vector3 originalLocalEulerAngles = Vector3.zero;
	private Vector3 shakeDir = Vector3.zero;
	private Vector3 shakeDir2 = Vector3.zero;
	private bool shaking;
	[HideInInspector]
	public bool isDefault;
	public GameObject objectToDropOnShake;
	public Transform objectDropPosition;
	public bool isUsing;

	public virtual void Awake()
	{
		isDefault = true;
		if (objectToDropOnShake != null)
		{
			objectToDropOnShake.SetActive (false);
		}
	}

	public virtual void Use()
	{
		isUsing = true;
		PlayUseSounds ();
		ShakeObject ();
	}

	protected void PlayUseSounds()
	{
		Sound.PlaySound(sound, gameObject);
		foreach (string extraSound in extraSounds) {
			Sound.PlaySound(extraSound, gameObject);
		}
	}
	public virtual void UpdateOnCarry(){ }

	public virtual void OnDrop()
	{
		StopAllCoroutines ();
		shaking = false;
		isUsing = false;
	}

	public virtual void ShakeObject(){
		Singleton<Vibration>.instance.Vibrate (0.5f, 0.5f, SHAKE_TIME);

		shakeTimer = 0;
		StopCoroutine ("Shake");
		// Restores the rest pose first if a shake is interrupted, so the new shake does not
		// capture an offset pose as its origin.
		if (shaking){
			transform.localPosition = originalLocalPosition;
			transform.localEulerAngles = originalLocalEulerAngles;
		}
		originalLocalPosition = transform.localPosition;
		originalLocalEulerAngles = transform.localEulerAngles;
		shakeDir = UnityEngine.Random.insideUnitSphere;
		shakeDir2 = UnityEngine.Random.insideUnitSphere;
		StartCoroutine ("Shake");
	}

	private IEnumerator Shake()
	{
		shaking = true;
		while (shakeTimer < SHAKE_TIME)
		{
			// Decay falls quadratically from 1 to 0: at 0.2 s of 0.4 it is 0.75.
			float multiplier = 1f - (shakeTimer/SHAKE_TIME) * (shakeTimer/SHAKE_TIME);
			transform.localPosition = originalLocalPosition + shakeDir * Mathf.Sin(Time.time * Mathf.PI * 2 * SHAKE_FREQ) * SHAKE_AMOUNT * multiplier;
			// Rotation uses 1000x the amount, so position sways up to 0.01 units and angles up to
			// about 10 degrees, at 7.3 Hz.
			transform.localEulerAngles = originalLocalEulerAngles + shakeDir2 * Mathf.Sin(Time.time * Mathf.PI * 2 * SHAKE_FREQ) * SHAKE_AMOUNT * 1000 * multiplier;
			shakeTimer += Time.deltaTime;
			if (shakeTimer > SHAKE_TIME * .5f && objectToDropOnShake != null)
			{
				objectToDropOnShake.SetActive (true);
				objectToDropOnShake.transform.position = objectDropPosition.position;
				objectToDropOnShake.transform.rotation = objectDropPosition.rotation;
				// Cleared so the object drops only once.
				objectToDropOnShake = null;
			}
			yield return null;
		}
		// Snaps back to the rest pose and clears isUsing when the shake finishes.
		transform.localPosition = originalLocalPosition;
		transform.localEulerAngles = originalLocalEulerAngles;
		shaking = false;
		isUsing = false;
    }
}
