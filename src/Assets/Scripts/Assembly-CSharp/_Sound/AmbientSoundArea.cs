/*
 * Keeps a looping ambient background tied to a box-shaped area and places it relative to the audio
 * listener every frame. While the listener is inside the box, or behind its forward face when
 * onlyStopAtForwardBound is set, the sound follows the listener fully 2D; outside, it sits on the
 * nearest point of the box and turns more 3D with distance. While the background plays, a
 * coroutine schedules one-shot detail sounds at random intervals. A BoxCollider on the same object
 * is required, and Update does nothing until the background is playing.
 */
using System.Collections;
using UnityEngine;

public class AmbientSoundArea : MonoBehaviour
{
	public Sound ambientBg;

	public string detailSound;

	public float maxPanLevel = 1f;

	public float detailMinInterval = 15f;

	public float detailMaxInterval = 30f;

	public bool onlyStopAtForwardBound;

	public bool playOnStartWhenInside;

	public bool enableDetails = true;

	private BoxCollider boxCollider;

	private bool detailScheduled;

	protected GameObject detailObject;

	private void Awake()
	{
		// Playback is left to Start (when playOnStartWhenInside is set) or to Play and Stop calls.
		ambientBg.playOnStart = false;
		// Child emitter that PlayDetail moves to the background's position before each detail
		// one-shot.
		detailObject = new GameObject("AmbientDetail");
		detailObject.transform.parent = base.transform;
	}

	protected virtual void Start()
	{
		boxCollider = GetComponent<BoxCollider>();
		if (boxCollider == null)
		{
			Debug.LogError("BoxCollider not found!");
			// Removing the component keeps Update from using the missing collider.
			Object.Destroy(this);
			return;
		}
		if (playOnStartWhenInside)
		{
			if (boxCollider.bounds.Contains(Player.instance.GetAudioListener().transform.position))
			{
				ambientBg.Play();
			}
			else
			{
				ambientBg.Stop();
			}
		}
	}

	public virtual void Update()
	{
		if (!ambientBg.IsPlaying())
		{
			return;
		}
		AudioListener audioListener = Player.instance.GetAudioListener();
		bool listenerInside = boxCollider.bounds.Contains(audioListener.transform.position);
		if (!listenerInside && onlyStopAtForwardBound)
		{
			// Centre of the forward face is position + forward * extents.z; a negative dot product
			// means the listener is still behind that face, so leaving through the sides or back
			// keeps the sound treated as inside.
			Vector3 forwardBound = base.transform.position + base.transform.forward * boxCollider.bounds.extents.z;
			if (Vector3.Dot(audioListener.transform.position - forwardBound, base.transform.forward) < 0f)
			{
				listenerInside = true;
			}
		}
		if (listenerInside)
		{
			ambientBg.transform.position = audioListener.transform.position;
			ambientBg.SetSpatialBlend(0f);
		}
		else
		{
			Vector3 closestPoint = boxCollider.ClosestPointOnBounds(audioListener.transform.position);
			float distance = Vector3.Distance(audioListener.transform.position, closestPoint);
			ambientBg.transform.position = closestPoint;
			// Blend is clamp01(distance / 2) * maxPanLevel: 1 m outside with maxPanLevel 1 gives
			// 0.5, and from 2 m on it stays at maxPanLevel.
			ambientBg.SetSpatialBlend(Mathf.Clamp01(distance / 2f) * maxPanLevel);
		}
		if (enableDetails && !detailScheduled && detailSound != null && detailSound.Length > 0)
		{
			// detailScheduled allows one pending detail at a time; with defaults a Random.value of
			// 0.5 waits 15 + 0.5 * 15 = 22.5 s.
			StartCoroutine(WaitAndPlayDetail(detailMinInterval + Random.value * (detailMaxInterval - detailMinInterval)));
		}
	}

	public void Stop()
	{
		ambientBg.Stop();
	}

	public void Play()
	{
		ambientBg.Play();
	}

	private IEnumerator WaitAndPlayDetail(float waitTime)
	{
		detailScheduled = true;
		yield return new WaitForSeconds(waitTime);
		// The background may have stopped during the wait, so it is checked again.
		if (ambientBg.IsPlaying())
		{
			PlayDetail();
		}
		detailScheduled = false;
	}

	protected virtual void PlayDetail()
	{
		detailObject.transform.position = ambientBg.transform.position;
		Sound.SoundRef soundRef = Sound.PlaySound(detailSound, detailObject);
		// Detail takes the background's current pan level so both sound equally spatial.
		soundRef.SetSpatialBlend(ambientBg.GetPanLevel());
	}
}
