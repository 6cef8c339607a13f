/*
 * Opens, closes and locks a door whose motion is played by the required AnimateLocalPosition, and
 * saves its open and locked flags through SaveManager. InitPersistent caches the animator,
 * registers a done delegate that closes the room portal if the door is not open, and registers the
 * door for saving. Opening opens the portal at once, but closing leaves the portal to that
 * delegate.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AnimateLocalPosition))]
public class GenericDoor : MonoBehaviour, IPersistent
{
	protected bool isOpen;
	protected bool isLocked;
	public bool isWorkingInDark;
	public bool startLocked;
	public RoomPortal roomPortal;
	protected AnimateLocalPosition positionAnimator;
	private string saveId;

	public string GetUniqueID()
	{
		return saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		SaveManager.SavePersistentBool(isOpen, "isOpen", ref dictionary);
		SaveManager.SavePersistentBool(isLocked, "isLocked", ref dictionary);
		return dictionary;
	}

	public void Load(Dictionary<string, string> data)
	{
		isLocked = false;
		// Applies the saved open state by force and without animation, so the phase jumps to 0 or
		// 1. The lock is restored only afterwards.
		if (SaveManager.LoadPersistentBool("isOpen", ref data))
		{
			Open(false, true);
		}
		else
		{
			Close(false, true);
		}
		isLocked = SaveManager.LoadPersistentBool("isLocked", ref data);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		positionAnimator = GetComponent<AnimateLocalPosition>();
		positionAnimator.SetAnimationDoneDelegate(animator => { if (!isOpen) ClosePortal(); });
		if (roomPortal != null && (bool)roomPortal.GetComponent<Renderer>())
		{
			roomPortal.GetComponent<Renderer>().enabled = true;
		}
		isLocked = startLocked;
		saveId = "genericdoor_" + SaveManager.CreateIDForStaticGameObject(base.gameObject);
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}

	private void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	public void ToggleOpen()
	{
		if (isOpen)
		{
			Close();
		}
		else
		{
			Open();
		}
	}

	public void Open(bool animate = true, bool force = false)
	{
		if ((isOpen || isLocked) && !force)
		{
			return;
		}
		// The door moves in LIGHT, and in DARK only when isWorkingInDark is set. In any other case
		// the call does nothing, even when forced.
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK && isWorkingInDark 
			|| Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.LIGHT)
		{
			if (positionAnimator == null)
			{
				positionAnimator = GetComponent<AnimateLocalPosition>();
			}
			positionAnimator.StopAnimating();
			isOpen = true;
			if (animate)
			{
				positionAnimator.StartAnimating();
				PlayOpenSound();
			}
			else
			{
				// Without animation the phase jumps straight to the fully open end, 1, and no
				// sound plays.
				positionAnimator.SetPhase(1f);
			}
			OpenPortal();
		}
	}

	protected virtual void PlayOpenSound()
	{

	}

	public void Close(bool animate = true, bool force = false)
	{
		// Close ignores both the lock and the dimension.
		if (isOpen || force)
		{
			positionAnimator.StopAnimating();
			isOpen = false;
			if (animate)
			{
				positionAnimator.StartAnimating(true);
				PlayCloseSound();
			}
			else
			{
				positionAnimator.SetPhase(0f);
			}
		}
	}

	protected virtual void PlayCloseSound()
	{

	}

	public void ToggleLock()
	{
		isLocked = !isLocked;
	}

	public void Lock()
	{
		isLocked = true;
	}

	public void Unlock()
	{
		isLocked = false;
	}

	public void UnlockAndOpen()
	{
		isLocked = false;
		Open();
	}

	public void CloseAndLock()
	{
		Close();
		isLocked = true;
	}

	public void OpenPortal()
	{
		if (roomPortal != null)
		{
			roomPortal.SetOpen();
		}
	}

	public void ClosePortal()
	{
		if (roomPortal != null)
		{
			roomPortal.SetOpen(false);
			if ((bool)roomPortal.GetComponent<Renderer>())
			{
				roomPortal.GetComponent<Renderer>().enabled = true;
			}
		}
	}

	private void OnCollisionEnter(Collision other)
	{
		if (other.transform.tag == "Player")
		{
			ForceOpen();
		}
	}

	/// <summary>
	/// Opening forces past the lock, while closing is unforced and only acts if the door is open.
	/// </summary>
	public void ForceToggleOpen()
	{
		if (isOpen)
		{
			Close(true, false);
		}
		else
		{
			Open(true, true);
		}
	}

	public void ForceOpen()
	{
		// Blocked only when there is a portal and the door is shut, locked and idle. A locked door
		// that is mid-animation can still be pushed open.
		if (roomPortal != null && !isOpen && isLocked && !positionAnimator.IsAnimating())
		{
			return;
		}
		// Unlike Open, this skips the dimension check and plays no sound.
		if (!isOpen)
		{
			positionAnimator.StopAnimating();
			isOpen = true;
			positionAnimator.ContinueAnimating(!positionAnimator.IsReverse());
			OpenPortal();
		}
	}
}
