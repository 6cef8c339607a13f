/*
 * Sets the front and back lock state of an assigned Door and shows each side on LEDs. The open LED
 * and its button light up when that side is OPEN, and the locked pair lights up otherwise. Every
 * lock or unlock call refreshes all eight LEDs at once.
 */
using UnityEngine;

public class DoorSecurityModule : MonoBehaviour
{
	public Door door;
	public LedLight frontOpen;
	public LedLight frontLocked;
	public LedLight backOpen;
	public LedLight backLocked;
	public LedLight frontOpenButton;
	public LedLight backOpenButton;
	public LedLight backLockedButton;
	public LedLight frontLockedButton;

	private void Start()
	{
		if (door == null)
		{
			Debug.LogError("No door assigned to door security module.", base.gameObject);
			base.enabled = false;
		}
		else
		{
			UpdateLeds();
		}
	}

	private void OnEnable()
	{
		UpdateLeds();
	}

	public void UnlockFront()
	{
		door.frontState = Door.State.OPEN;
		UpdateLeds();
	}

	public void LockFront()
	{
		door.frontState = Door.State.LOCKED;
		UpdateLeds();
	}

	public void UnlockBack()
	{
		door.backState = Door.State.OPEN;
		UpdateLeds();
	}

	public void LockBack()
	{
		door.backState = Door.State.LOCKED;
		UpdateLeds();
	}

	private void UpdateLeds()
	{
		// Any state other than OPEN counts as locked, so each side's open and locked pairs are
		// always in opposite states.
		if (door.frontState == Door.State.OPEN)
		{
			frontLocked.SetOff();
			frontLockedButton.SetOff();
			frontOpen.SetOn();
			frontOpenButton.SetOn();
		}
		else
		{
			frontLocked.SetOn();
			frontLockedButton.SetOn();
			frontOpen.SetOff();
			frontOpenButton.SetOff();
		}
		if (door.backState == Door.State.OPEN)
		{
			backLocked.SetOff();
			backLockedButton.SetOff();
			backOpen.SetOn();
			backOpenButton.SetOn();
		}
		else
		{
			backLocked.SetOn();
			backLockedButton.SetOn();
			backOpen.SetOff();
			backOpenButton.SetOff();
		}
	}
}
