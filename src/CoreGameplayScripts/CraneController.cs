/*
 * Drives a crane from in-room joysticks and debug keys. Horizontal joysticks push two rigidbodies
 * along their local right and forward axes, vertical joysticks coil or uncoil a rope, and a toggle
 * switches a magnet together with its linked objects. In FixedUpdate, when any rope segment
 * stretches past 1.35 times the longest link length, the forces recorded on the previous physics
 * step are reversed to pull the crane back. The powered flag gates movement and the magnet toggle,
 * and it is the only value saved and loaded.
 */
using UnityEngine;

public class CraneController : RoomBehaviour, IPersistent 
{
	public Rigidbody objectX;
	public Rigidbody objectZ;
	
	public UltimateRope rope;
	
	public Magnet magnet;
	public Rigidbody craneMagnerRoot;
	public GameObject[] magnetObjects;

	public JoystickInteraction[] controlJoysticks;
	public JoystickInteraction[] verticalJoysticks;
	public float objectXForce = 1f;
	public float objectZForce = .5f;
	public float forkForce = 1f;
	public float ropeExtendSpeed = 5f;
	public bool powered = true;
	private Sound.SoundRef horizontalMoveSound;
	private Sound.SoundRef verticalMoveSound;

	/// <summary>
	/// Sums of the joystick-driven velocity changes applied on the latest physics step, kept so
	/// FixedUpdate can reverse them when the rope overstretches.
	/// </summary>
	private float prevXForce;
	private float prevZForce;
	private float prevExtendForce;

	/// <summary>
	/// Must be assigned: UpdateMagnetEmission uses it without a null check, starting from Start.
	/// </summary>
	public AnimateEmission magnetButtonEmission;

    public void InitPersistent()
    {
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

	/// <summary>
	/// Shift held with X or Z selects the opposite direction of the same key binding.
	/// </summary>
	protected override void Start ()
	{
		DebugInputManager.RequestKeyCode (KeyCode.X, this, KeyCode.LeftShift, "Move magnet left");
		DebugInputManager.RequestKeyCode (KeyCode.X,this, "Move magnet right");
		DebugInputManager.RequestKeyCode (KeyCode.Z, this, KeyCode.LeftShift,"Move magnet backward");
		DebugInputManager.RequestKeyCode (KeyCode.Z, this, "Move magnet forward");
		DebugInputManager.RequestKeyCode (KeyCode.PageUp, this, "Move magnet up");
		DebugInputManager.RequestKeyCode (KeyCode.PageDown, this, "Move magnet down");
		DebugInputManager.RequestKeyCode (KeyCode.Home, this, "Turn magnet on/off");
        UpdateMagnetEmission();
		base.Start ();
	}

	/// <summary>
	/// Shows or hides the rope and magnet root with the room, skipping whichever reference is null.
	/// </summary>
	public override void RoomActivation(bool enabled)
	{
		if (rope != null) {
			rope.gameObject.SetActive (enabled);
		}
		if (craneMagnerRoot != null) {
			craneMagnerRoot.gameObject.SetActive(enabled);
		}
	}

	/// <summary>
	/// Only stores the flag and refreshes the button; Update and FixedUpdate read powered on every
	/// call, so movement stops immediately.
	/// </summary>
	public void SetPower(bool power)
	{
		powered = power;
		UpdateMagnetEmission ();
	}

	/// <summary>
	/// Ignored while unpowered; flips the magnet and sets every object in magnetObjects to match,
	/// playing the on or off sound at objectZ.
	/// </summary>
	public void TriggerMagnet()
	{
		if (!powered)return;
		if (magnet != null) {
			magnet.enabled = !magnet.enabled;
			Sound.PlaySound (magnet.enabled ? "crane_magnet_on" : "crane_magnet_off", objectZ.gameObject, 0.5f);
			foreach (var o in magnetObjects) {
				o.SetActive(magnet.enabled);
			}
		}
        UpdateMagnetEmission();
	}

    /// <summary>
    /// Unpowered forces phase 1. When powered, an animation starts only if none is running and the
    /// phase is on the wrong side of 0.5: reversed when the magnet is on and the phase is above
    /// 0.5, forward when it is off and the phase is below 0.5. Update calls this every frame, so
    /// the check keeps it from restarting mid-animation.
    /// </summary>
    private void UpdateMagnetEmission()
    {
		if (!powered) {
			magnetButtonEmission.SetPhase (1f);
		} else if (magnet.enabled) {
			if (!magnetButtonEmission.IsAnimating () && magnetButtonEmission.GetAnimationPhase () > 0.5f)
				magnetButtonEmission.StartAnimating (true);
		} else {
			if (!magnetButtonEmission.IsAnimating () && magnetButtonEmission.GetAnimationPhase () < 0.5f)
				magnetButtonEmission.StartAnimating ();
		}
    }

	private void FixedUpdate () {
		if (!powered)return;

		// Target pitch for the horizontal move sound: 1 normally, or 1.3 plus or minus up to 0.2
		// when the rope is overstretched.
		float pitchMod = 1f;
		if (rope != null) {
			// linkLength becomes the longest configured link length; actualLength becomes the
			// longest measured gap between adjacent segment links across all nodes.
			var linkLength = 0f;

			for(int i = 0; i < rope.LinkLengths.Length; ++i)
			{
				var length = rope.LinkLengths[i];
				linkLength = Mathf.Max(length, linkLength);
			}

			var actualLength = 0f;

			for(int ni = 0; ni < rope.RopeNodes.Count; ++ni)
			{
				var curNode = rope.RopeNodes[ni];
				for(int si = 1; si < curNode.segmentLinks.Length; ++si)
				{
					var curLink = curNode.segmentLinks[si];
					var prevLink = curNode.segmentLinks[si - 1];

					var distance = (curLink.transform.position - prevLink.transform.position).magnitude;

					actualLength = Mathf.Max(distance, actualLength);
				}
			}

			// Example: with a longest link of 1.0, a segment measured at 1.4 exceeds 1.35, so last
			// step's X and Z velocity changes are applied negated at 2.2 times and the last coil
			// change is reversed at 1.05 times.
			if (actualLength > linkLength * 1.35f){
				objectX.AddRelativeForce(-prevXForce * 2.2f * Vector3.right, ForceMode.VelocityChange);
				objectZ.AddRelativeForce(-prevZForce * 2.2f * Vector3.forward, ForceMode.VelocityChange);
				rope.ExtendRope(UltimateRope.ERopeExtensionMode.CoilRotationIncrement, -prevExtendForce * 1.05f);
				pitchMod = 1.3f + (0.2f * Mathf.Sin(UnityEngine.Random.value * Mathf.PI * 2f));
			}
		}

		if (controlJoysticks != null) {
			prevXForce = 0f;
			prevZForce = 0f;
			// Checked across all joysticks first so that an idle joystick does not fade the sound
			// while another is still moving.
			bool anyMoving = false;
			foreach(var c in controlJoysticks)
			{
				if (c != null && Mathf.Abs(c.GetHorizontal()) + Mathf.Abs(c.GetVertical()) > 0f) anyMoving = true;
			}
			foreach(var j in controlJoysticks)
			{
				if (j == null) continue;
				// Axes are negated; the vertical axis drives objectX along its local right axis
				// and the horizontal axis drives objectZ along its local forward axis.
				var horizontal = -j.GetHorizontal ();
				var vertical = -j.GetVertical ();

				if(Mathf.Abs(horizontal) + Mathf.Abs(vertical) > 0f)
				{
					// Created once at volume 0 and reused afterwards; later it resumes at pitch 1
					// and eases toward volume 1 and pitchMod at 3 units per second.
					if (horizontalMoveSound == null)
					{
						horizontalMoveSound = Sound.PlaySound("crane_move_left-right", objectZ.gameObject, 0f);
					}
					else if (!horizontalMoveSound.IsPlaying())
					{
						horizontalMoveSound.SetPitch(1f);
						horizontalMoveSound.Play();
					}
					horizontalMoveSound.SetVolume(Mathf.MoveTowards(horizontalMoveSound.GetVolume(), 1f, Time.deltaTime * 3f));
					horizontalMoveSound.SetPitch(Mathf.MoveTowards(horizontalMoveSound.GetPitch(), pitchMod, Time.deltaTime * 3f));
				}
				else if (!anyMoving && horizontalMoveSound != null && horizontalMoveSound.IsPlaying())
				{
					// Volume falls at 3 per second and pitch eases toward 0.75; at zero volume the
					// sound is paused rather than dropped, so the same SoundRef can resume it.
					horizontalMoveSound.SetVolume(Mathf.MoveTowards(horizontalMoveSound.GetVolume(), 0f, Time.deltaTime * 3f));
					horizontalMoveSound.SetPitch (Mathf.MoveTowards (horizontalMoveSound.GetPitch (), 0.75f, Time.deltaTime * 0.75f));
					if (horizontalMoveSound.GetVolume() <= 0f) {
						horizontalMoveSound.Pause();
					}
				}

				// Accumulated for the overstretch correction on the next step.
				prevXForce += objectXForce * vertical;
				prevZForce += objectZForce * horizontal;

				objectX.AddRelativeForce(objectXForce * vertical * Vector3.right, ForceMode.VelocityChange);
				objectZ.AddRelativeForce(objectZForce * horizontal * Vector3.forward, ForceMode.VelocityChange);
			}
		}

		if (verticalJoysticks != null) {
			prevExtendForce = 0f;
			bool anyExtending = false;
			foreach(var c in verticalJoysticks)
			{
				if (c != null && c.GetVertical() != 0f) anyExtending = true;
			}
			foreach(var j in verticalJoysticks) {
				if (j == null) continue;
				var verticalAxis = j.GetVertical();

				// Accumulates the same per-step coil increment passed to ExtendRope, so an
				// overstretch can undo it.
				prevExtendForce += ropeExtendSpeed * verticalAxis * Time.fixedDeltaTime;

				if (verticalAxis != 0f){
					if (verticalMoveSound == null)
					{
						verticalMoveSound = Sound.PlaySound("crane_move_up_down", objectZ.gameObject, 0f);
					}
					else if (!verticalMoveSound.IsPlaying())
					{
						// Unlike the horizontal sound, the pitch here is set only on resume and is
						// not eased each step.
						verticalMoveSound.SetPitch(1f * pitchMod);
						verticalMoveSound.Play();
					}
					verticalMoveSound.SetVolume(Mathf.MoveTowards(verticalMoveSound.GetVolume(), 1f, Time.deltaTime * 3f));

					rope.ExtendRope(UltimateRope.ERopeExtensionMode.CoilRotationIncrement, ropeExtendSpeed * verticalAxis * Time.fixedDeltaTime);
				} else if (!anyExtending && verticalMoveSound != null && verticalMoveSound.IsPlaying())
				{
					verticalMoveSound.SetVolume(Mathf.MoveTowards(verticalMoveSound.GetVolume(), 0f, Time.deltaTime * 3f));
					verticalMoveSound.SetPitch (Mathf.MoveTowards (verticalMoveSound.GetPitch (), 0.8f, Time.deltaTime * 0.6f));
					if (verticalMoveSound.GetVolume() <= 0f)
					{
						verticalMoveSound.Pause();
					}
				}
			}
		}

	}

	/// <summary>
	/// Debug-key control that runs per frame, so forces and rope changes are scaled by
	/// Time.deltaTime. PageDown adds ropeExtendSpeed and PageUp subtracts it, so holding both
	/// cancels out.
	/// </summary>
	private void Update()
	{
		if (!powered)return;
		UpdateMagnetEmission();
		if (DebugInputManager.GetKey(KeyCode.X, this))
		{
			if (objectX != null)
			{
				objectX.AddRelativeForce((DebugInputManager.GetKey(KeyCode.X, this, KeyCode.LeftShift) ? -1 : 1) * objectXForce * Vector3.right * Time.deltaTime, ForceMode.VelocityChange);
			}
		}

		if (DebugInputManager.GetKey(KeyCode.Z, this))
		{
			if (objectZ != null)
			{
				objectZ.AddRelativeForce((DebugInputManager.GetKey(KeyCode.Z, this, KeyCode.LeftShift) ? -1 : 1) * objectZForce * Vector3.forward * Time.deltaTime, ForceMode.VelocityChange);
			}
		}

		if (rope != null)
		{
			float extendAxis = 0;
			if (DebugInputManager.GetKey(KeyCode.PageDown, this))
			{
				extendAxis += ropeExtendSpeed;
			}
			if (DebugInputManager.GetKey(KeyCode.PageUp, this))
			{
				extendAxis -= ropeExtendSpeed;
			}
			if (extendAxis != 0)
			{
				rope.ExtendRope(UltimateRope.ERopeExtensionMode.CoilRotationIncrement, extendAxis * Time.deltaTime);
			}
		}

		if (magnet != null)
		{
			if (DebugInputManager.GetKey(KeyCode.Home,this))
			{
				magnet.enabled = !magnet.enabled;
                UpdateMagnetEmission();
			}
		}
	}

    public string GetUniqueID()
    {
        return "Crane";
    }

    public System.Collections.Generic.Dictionary<string, string> GetSaveData()
    {
        System.Collections.Generic.Dictionary<string, string> retDict = new System.Collections.Generic.Dictionary<string, string>();
        SaveManager.SavePersistentBool(powered, "powered", ref retDict);
        return retDict;
    }

    /// <summary>
    /// SetPower stores the loaded value again and also refreshes the button emission.
    /// </summary>
    public void Load(System.Collections.Generic.Dictionary<string, string> data)
    {
        powered = SaveManager.LoadPersistentBool("powered", ref data);
        SetPower(powered);
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
}
}
