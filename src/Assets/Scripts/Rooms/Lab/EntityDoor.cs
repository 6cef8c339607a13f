/*
 * Drives the lab's excavation door in stages: hatches with pressure effects, pegs, a door offset,
 * the main door animation and the portals that link rooms. UnlockPhase1 vents and opens the lower
 * hatches, and UnlockPhase2 does the same for the upper ones. UnlockPhase3 slides the pegs and the
 * door offset. Open links the portals and runs PlayAndOpen, which waits for the portal, animates
 * the door and autosaves. Only the closed flag is saved; Load snaps the door open when it is
 * false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EntityDoor : MonoBehaviour, IPersistent
{
	public RoomPortal roomPortal;
	public AnimateLocalPosition doorAnim;
    /// <summary>
    /// True while PlayAndOpen runs, including its closing 10 s wait; it blocks Open and keeps
    /// Update from reopening the portal.
    /// </summary>
    private bool isAnimating;
	private Room thisRoom;
	private bool closed = true;

	public DoorHatch[] upperHatches;
	public DoorHatch[] lowerHatches;

	[System.Serializable]
	public class DoorHatch
	{
		public AnimateLocalRotation hatch;
		public Fluidity.Volume.FluidVolume hatchPressure;
	}

	public AnimateLocalPosition pegs;
	public AnimateLocalPosition doorOffset;
	public Fluidity.Volume.FluidVolume doorFully;
	public RoomPortal doorPortal;
	public RoomPortal[] linkedPortals;
	public CaveEntrance caveEntrance;

	public void InitPersistent ()
	{
		Singleton<SaveManager>.instance.AddPersistentObject (this);
	}

	private void Start ()
	{
		thisRoom = GetComponentInParent<Room> ();

		// Both pressure effects start hidden, and passing false plays no exhaust sound.
		SetLockPressure (false, lowerHatches);
		SetLockPressure (false, upperHatches);

		DebugInputManager.RequestKeyCode (KeyCode.D, this, KeyCode.RightShift, "Open excavation door.");
	}

	public string GetUniqueID ()
	{
		return "EntityDoor";
	}

	public MonoBehaviour GetMonoBehaviour ()
	{
		return this;
	}
	
	public Dictionary<string, string> GetSaveData ()
	{
		Dictionary<string, string> ret = new Dictionary<string, string> ();
		
		SaveManager.SavePersistentBool (closed, "closed", ref ret);
		
		return ret;
	}

	public void Load (Dictionary<string, string> data)
	{
		closed = SaveManager.LoadPersistentBool ("closed", ref data);

		Debug.Log ("Entity door is closed: " + closed);
		if (!closed) {
			// Set door in open position
			pegs.SetPhase (1f);
			doorAnim.SetPhase (1f);

			// Set hatches in open position
			InstantOpenHatches (lowerHatches);
			InstantOpenHatches (upperHatches);

			// Link portals
			LinkPortals ();

			// Open door portal
			doorPortal.SetOpen (true);
		}
	}

	private void Update ()
	{
		if (DebugInputManager.GetKeyDown (KeyCode.D, this, KeyCode.RightShift))
			Open ();

		// Reopens the door portal each frame while the room is active, the door is open and no
		// animation is running.
		if (thisRoom.gameObject.activeSelf && !isAnimating && !closed && !doorPortal.IsOpen ()) {
			doorPortal.SetOpen (true);
		}
	}

	public void Open ()
	{
		// Guards against repeat calls; PlayAndOpen clears closed at once, so a second Open does
		// nothing.
		if (closed && !isAnimating) {
			// Link the portals
			LinkPortals ();
			StartCoroutine ("PlayAndOpen");
		}
	}

	private void SetLockPressure (bool active, DoorHatch[] hatches)
	{
		for (int i = 0; i < hatches.Length; i++) {
			hatches[i].hatchPressure.gameObject.SetActive (active);
			if (active) {
				// Alternates sound variants by index, e.g. hatches 0 and 2 use _03 and hatch 1
				// uses _06.
				Sound.PlaySound ("pod_landing_exhaust", hatches[i].hatch.transform.position, 1f, new float?(0.8f), (i % 2 == 0 ? "pod_landing_exhaust_03" : "pod_landing_exhaust_06"));
			}
		}
	}

	private void InstantOpenHatches (DoorHatch[] hatches)
	{
		// Set hatches in open position
		for (int i = 0; i < hatches.Length; i++) {
			hatches[i].hatch.SetPhase (1f);
		}
		SetLockPressure (false, hatches);
	}

	private void LinkPortals ()
	{
		// Link the portals
		for (int i = 0; i < linkedPortals.Length; i++) {
			linkedPortals[i].LinkRooms (doorPortal, "Lab");
		}
	}

	private IEnumerator UnlockHatches (DoorHatch[] hatches)
	{
		// Indexes hatches 0 and 1 directly, so each array passed here needs at least two entries.
		float origOpacity = hatches[0].hatchPressure.OpacityModifier;

		// turn on pipes
		hatches[0].hatchPressure.Simulation.emitFluid = true;
		hatches[1].hatchPressure.Simulation.emitFluid = true;
		hatches[0].hatchPressure.Simulation.emitterForce = 40.0f;
		hatches[1].hatchPressure.Simulation.emitterForce = 40.0f;

		// show hatch pressure
		SetLockPressure (true, hatches);


		float t = 0f;

		// fade opacity to origional
		while (t < 0.25f) {
			for (int i = 0; i < hatches.Length; i++) {
				// Fades in over 0.25 s, e.g. at t = 0.125 the opacity is half of origOpacity.
				hatches[i].hatchPressure.OpacityModifier = (t / 0.25f) * origOpacity;
			}
			yield return null;
			t += Time.deltaTime;
		}
		// just in case
		for (int i = 0; i < hatches.Length; i++) {
			hatches[i].hatchPressure.OpacityModifier = origOpacity;
		}
		
		// wait a bit 
		yield return new WaitForSeconds (3f);
		
		// animate hatches
		AnimateHatches (hatches);

		// fade the pipe
		t = 0f;
		while(t < 5)
		{
			// Emitter force falls linearly from 40 to 0 over 5 s, e.g. 20 at t = 2.5.
			hatches[0].hatchPressure.Simulation.emitterForce = Mathf.Lerp (40, 0, t / 5.0f);
			hatches[1].hatchPressure.Simulation.emitterForce = Mathf.Lerp (40, 0, t / 5.0f);
			yield return null;
			t += Time.deltaTime;
		}
		// turn off pipe
		hatches[0].hatchPressure.Simulation.emitFluid = false;
		hatches[1].hatchPressure.Simulation.emitFluid = false;

		// remove hatch pressures
		yield return new WaitForSeconds(15f);
		SetLockPressure(false, hatches);
	}

	private void AnimateHatches (DoorHatch[] hatches)
	{
		Vector3 hatchPos = Vector3.zero;

		for (int i = 0; i < hatches.Length; i++) {
			hatches[i].hatch.StartAnimating ();
			hatchPos += hatches[i].hatch.transform.position;
		}

		if (hatches.Length > 0) {
			// The bolt sound plays at the hatches' average position, e.g. hatches at x = 0 and x =
			// 4 give x = 2; an empty array plays nothing.
			hatchPos *= 1f / hatches.Length;
			Sound.PlaySound ("lab_door_sidebolt", hatchPos);
		}
	}

	public void UnlockPhase1 ()
	{
		SetLockPressure (false, upperHatches);
		// Hides the other set's pressure effect before venting this one.
		StartCoroutine ("UnlockHatches", lowerHatches);
	}

	public void UnlockPhase2 ()
	{
		SetLockPressure (false, lowerHatches);
		StartCoroutine ("UnlockHatches", upperHatches);
	}

	public void UnlockPhase3 ()
	{
		pegs.StartAnimating ();
		doorOffset.StartAnimating ();
	}

	private IEnumerator PlayAndOpen ()
	{
		isAnimating = true;
		closed = false;
		// Uses the assigned roomPortal if there is one, otherwise a RoomPortal on this object; the
		// door animates even if neither exists.
		RoomPortal portal = roomPortal;
	
		if (portal == null)
			portal = GetComponent<RoomPortal> ();
		if (portal != null) {
			portal.PrepareForOpening ();
			// Waits for the portal to finish preparing before the door moves.
			while (!portal.IsReady ()) {
				yield return null;
			}
		}

		doorAnim.StartAnimating (closed);

		if (portal != null) {
			if (!closed)
				portal.SetOpen (true);
			portal.AnimateLights (!closed, doorAnim.GetTimeUntilCompletion ());
		}

		if (caveEntrance != null)
			caveEntrance.Animate ();

		if (portal != null && closed)
			portal.SetOpen (false);

		AnalyticsModule.Event ("entityDoorOpen", "playTime", StatsTracker.totalPlayTime);
		Singleton<SaveManager>.instance.AutoSave ();

		if (!closed) {
			// Holds isAnimating for 10 s, which delays Update's portal reopen check.
			yield return new WaitForSeconds (10f);
		}

		isAnimating = false;
	}
}
