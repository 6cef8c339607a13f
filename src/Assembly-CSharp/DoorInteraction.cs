/*
 * Opens and closes a door by playing one animation clip each time the player interacts. The
 * coroutine PlayAndChangeState waits for an optional RoomPortal to be ready, runs Sequence Begin
 * callbacks, plays the clip, flips closed and updates the portal. After waiting the clip's length
 * it runs the End callbacks, and on opening it deactivates objects, clears locks and may start
 * AutoClose. The animating flag blocks overlapping runs, Animate queues one run behind the current
 * one, and Update disables interaction from a locked side.
 */
using Sequence;
using System.Collections;
using UnityEngine;

public class DoorInteraction : PlayerInteraction
{
	public Animation actionAnimation;
	public bool autoClose = true;
	public float autoCloseDistance = 4f;
	public string animationName;
	public float animationSpeed = 1f;
	public bool closed;
	public bool animating;
	public Transform autoCloseTransform;
	public string autoCloseSound;
	public Sequence.Sequence[] sequenceCallbacks;
	public RoomPortal roomPortal;
	public string roomSyncSoundLoop;
	public bool disableLockingOnOpen = true;
	public bool frontSideLocked;
	public bool backSideLocked;
	public GameObject[] deactivateOnOpen;
	private bool waitingForAnimation;

	protected override void Start()
	{
		base.Start();
		SetupSingleCallback(base.gameObject, "PlayerInteraction");
		SetupAutoclose();
	}

	public void SetupAutoclose()
	{
		// By default the autoclose distance is measured from the player.
		if (autoClose && autoCloseTransform == null && Player.instance != null)
		{
			autoCloseTransform = Player.instance.transform;
		}
	}

	public void PlayerInteraction()
	{
		// Ignored while a run is in progress; Animate queues a run instead.
		if (!animating)
		{
			StartCoroutine(PlayAndChangeState());
		}
	}

	private IEnumerator PlayAndChangeState()
	{
		animating = true;
		RoomPortal portal = roomPortal;
		if (portal == null)
		{
			portal = GetComponent<RoomPortal>();
		}
		if (portal != null)
		{
			portal.PrepareForOpening();
			Sound.SoundRef waitingSound = null;
			// Blocks until the portal is ready, starting the optional loop sound once and fading
			// it out afterwards.
			while (!portal.IsReady())
			{
				if (waitingSound == null && roomSyncSoundLoop != null && roomSyncSoundLoop.Length > 0)
				{
					waitingSound = Sound.PlaySound(roomSyncSoundLoop, base.gameObject);
				}
				yield return null;
			}
			if (waitingSound != null)
			{
				waitingSound.Fadeout(0.5f);
			}
		}
		if (sequenceCallbacks != null)
		{
			foreach (Sequence.Sequence s in sequenceCallbacks)
			{
				// Begin runs one after another for enabled sequences only; End later runs for
				// every non-null one.
				if (!(s == null) && s.enabled)
				{
					yield return StartCoroutine(s.Begin(base.gameObject));
				}
			}
		}
		if (closed)
		{
			AnimationManager.PlayAnimation(actionAnimation, animationName, false, animationSpeed);
		}
		else
		{
			AnimationManager.PlayAnimation(actionAnimation, animationName, true, animationSpeed);
		}
		closed = !closed;
		if (portal != null)
		{
			if (!closed)
			{
				portal.SetOpen();
			}
			// The lights animate over the clip's play time; for example, a 2 s clip at speed 2
			// gives 1 s.
			portal.AnimateLights(!closed, actionAnimation[animationName].length / animationSpeed);
		}
		yield return new WaitForSeconds(actionAnimation[animationName].length / animationSpeed);
		// The portal is marked open before opening starts but is shut only after the closing
		// animation finishes.
		if (portal != null && closed)
		{
			portal.SetOpen(false);
		}
		// animating clears before the End callbacks, so a new interaction can start while they
		// run.
		animating = false;
		if (sequenceCallbacks != null)
		{
			foreach (Sequence.Sequence s2 in sequenceCallbacks)
			{
				if (!(s2 == null))
				{
					yield return StartCoroutine(s2.End(base.gameObject));
				}
			}
		}
		if (!closed)
		{
			if (deactivateOnOpen.Length > 0)
			{
				for (int i = 0; i < deactivateOnOpen.Length; i++)
				{
					if (deactivateOnOpen[i] == null)
					{
						Debug.LogError("DoorInteraction has null deactivateOnOpen game object!");
					}
					else
					{
						deactivateOnOpen[i].SetActive(false);
					}
				}
			}
			if (disableLockingOnOpen)
			{
				frontSideLocked = false;
				backSideLocked = false;
			}
		}
		// AutoClose starts after every toggle, but its loop exits at once when the door is closed.
		if (autoClose)
		{
			StartCoroutine(AutoClose());
		}
	}

	protected override void Update()
	{
		if (Application.isPlaying && (backSideLocked || frontSideLocked))
		{
			// playerOnFrontSide is true when the player stands opposite the door's up axis. Each
			// locked side disables interaction while the player is on it, and it is re-enabled
			// only if the other side is unlocked.
			Vector3 rhs = base.transform.position - Player.instance.transform.position;
			bool playerOnFrontSide = Vector3.Dot(base.transform.up, rhs) > 0f;
			if (backSideLocked && !playerOnFrontSide)
			{
				disabled = true;
			}
			else if (!frontSideLocked)
			{
				disabled = false;
			}
			if (frontSideLocked && playerOnFrontSide)
			{
				disabled = true;
			}
			else if (!backSideLocked)
			{
				disabled = false;
			}
		}
		base.Update();
	}

	public void Animate()
	{
		StartCoroutine(AnimateWhenReady());
	}

	private IEnumerator AnimateWhenReady()
	{
		// Only one waiter exists at a time; further Animate calls made while it waits are dropped.
		if (!waitingForAnimation)
		{
			waitingForAnimation = true;
			while (animating)
			{
				yield return null;
			}
			waitingForAnimation = false;
			yield return StartCoroutine(PlayAndChangeState());
		}
	}

	private IEnumerator AutoClose()
	{
		// Polls each frame while the door stays open and idle. Once the tracked transform is
		// farther than autoCloseDistance (compared squared), it requests a close through Animate
		// and stops.
		while (!animating && !closed)
		{
			if (autoCloseTransform != null)
			{
				float num = (autoCloseTransform.position - base.transform.position).sqrMagnitude;
				if (num > autoCloseDistance * autoCloseDistance)
				{
					Animate();
					if (autoCloseSound != null && autoCloseSound.Length > 0)
					{
						Sound.PlaySound(autoCloseSound, base.gameObject);
					}
					break;
				}
			}
			yield return null;
		}
	}
}
