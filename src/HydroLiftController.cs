/*
 * Drives a two-level lift built from a lift animator and optional top and bottom gate animators,
 * and saves whether it is broken and at the top. Trigger methods close the gate at the current
 * level, start the lift after that gate's duration, and reopen gates when travel ends, all through
 * named Invoke calls. liftUp is flipped when travel starts, so during travel it names the
 * destination. Update pulses the button lights and plays the move sound while the lift animates.
 */
using UnityEngine;
using System.Collections.Generic;

public class HydroLiftController : MonoBehaviour, IPersistent {
	public AnimateLocalPosition lift;
	public AnimateLocalPosition topGate;
	public AnimateLocalPosition bottomGate;
	bool liftUp = true;
    public bool broken;

	public bool enablePlayerJump = true;

	private Sound.SoundRef moveSound;

	public bool startFromTop = true;

	/// <summary>
	/// Read from the first light only and used as the base for every light; stays 0 when there are
	/// no lights.
	/// </summary>
	private float startLightIntensity;
	public Light [] buttonLights;
    private MeshRenderer[] buttonEmis;
	public GameObject m_frontGate;

	private string saveId;

	public string GetUniqueID()
	{
		// HydroLiftController is part of Persistent Prefab, FrontGate is on a unique level path
		return Utils.GetFullPathToObject(gameObject);
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string,string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentBool (broken, "broken", ref data);
		SaveManager.SavePersistentBool (liftUp, "liftUp", ref data);
		return data;
    }

	public void Load(Dictionary<string,string> data)
	{
		broken = SaveManager.LoadPersistentBool("broken", ref data);
		liftUp = SaveManager.LoadPersistentBool("liftUp", ref data);
		// If InitPersistent runs afterwards, it copies startFromTop into liftUp, so syncing here
		// keeps the loaded position. Mapping: up gives lift 0, top gate 1, bottom gate 0; down
		// gives lift 1, top gate 0, bottom gate 1.
		startFromTop = liftUp;
		lift.SetPhase(liftUp == false ? 1 : 0);
		if(topGate != null)
			topGate.SetPhase(liftUp == false ? 0 : 1);
		if(bottomGate != null)
			bottomGate.SetPhase(liftUp == false ? 1 : 0);
	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

    public void InitPersistent()
    {
        buttonEmis = new MeshRenderer[buttonLights.Length];
        for (var i = 0; i < buttonLights.Length; i++)
        {
            buttonEmis[i] = Utils.GetComponentFromParent<MeshRenderer>(buttonLights[i].transform);
        }
        if(buttonLights.Length > 0) startLightIntensity = buttonLights[0].intensity;
        lift.SetAnimationDoneDelegate(AnimationDone);
        liftUp = startFromTop;
		SaveManager.instance.AddPersistentObject (this);

		foreach(var col in GetComponentsInChildren<Collider>())
		{
            col.tag = "MovingPlatform";
        }
    }

    /// <summary>
    /// Toggles the lift, ignored while broken or anything animates. With gate duration 1 and lift
    /// duration 4, the move starts at 1 s and the gates open at 5 s.
    /// </summary>
    void TriggerLift()
	{
		if(broken || SomethingIsAnimating())
			return;

		float delay = CloseGates();

		if(Inventory.instance != null)
            Inventory.instance.Hide();

		if(liftUp)
		{
			Invoke("MoveLiftDown", delay);
		}
		else
		{
			Invoke("MoveLiftUp", delay);
		}
		Invoke("OpenGates", lift.duration + delay);
	}

	void TriggerLiftDown()
    {
        // While the lift rises, liftUp is already true, so pressing down reverses it. If only a
        // gate is moving, StopAndGoBack does nothing because it checks the lift alone, and the
        // request is dropped.
        if (SomethingIsAnimating() && liftUp)
        {
            StopAndGoBack();
            return;
        }

        if (broken || !liftUp)
            return;

		float delay = CloseGates();

		Invoke("MoveLiftDown", delay);
		Invoke("OpenGates", lift.duration + delay);
	}

	void TriggerLiftUp()
    {
        if (SomethingIsAnimating() && !liftUp)
        {
            StopAndGoBack();
            return;
        }

        if (broken || liftUp)
            return;

		float delay = CloseGates();

		Invoke("MoveLiftUp", delay);
		Invoke("OpenGates", lift.duration + delay);
	}

	void MoveLiftUp()
	{
		liftUp = true;
		lift.StartAnimating(liftUp);
		Sound.PlaySound("elevator_move_start", gameObject);
    }

	void MoveLiftDown()
	{
		liftUp = false;
        lift.StartAnimating(liftUp);
		Sound.PlaySound("elevator_move_start", gameObject);
    }

    /// <summary>
    /// Only reacts while the lift is heading down, halting and reversing it.
    /// </summary>
    public void BottomHit()
    {
        if(!liftUp)
        {
            StopAndGoBack();
        }
    }

    bool lightsSetup = false;
    /// <summary>
    /// Runs once, from the first Update, giving each light a 3 to 5 distance fade.
    /// </summary>
    void SetupLights()
    {
        if (lightsSetup)
            return;
        
        for(int i = 0; i < buttonLights.Length; i++)
        {
            if (buttonLights[i] != null)
            {
                var fade = buttonLights[i].gameObject.AddComponent<LightDistanceFade>();
                fade.startFadeDistance = 3f;
                fade.endFadeDistance = 5f;
            }
        }

        lightsSetup = true;
    }

    /// <summary>
    /// No-op unless the lift is moving. It cancels the pending OpenGates, opens the gates at once
    /// and reverses after 6 s.
    /// </summary>
    public void StopAndGoBack()
    {
        if (lift.IsAnimating())
        {
            lift.StopAnimating();

			Sound.PlaySound("elevator_move_end", gameObject);

            CancelInvoke("OpenGates");
            OpenGates();
            Invoke("GoBack", 6f);
        }
    }

    void GoBack()
    {
        // CloseGates and ContinueAnimating both see the value before the flip. The returned gate
        // delay is ignored, so motion resumes at once, and OpenGates is rescheduled for the
        // remaining travel time.
        CloseGates();
        lift.ContinueAnimating(!liftUp);
        Sound.PlaySound("elevator_move_start", gameObject);

        liftUp = !liftUp;

        CancelInvoke("OpenGates");
        Invoke("OpenGates", lift.GetTimeUntilCompletion());
    }

    /// <summary>
    /// Returns the closing gate's duration as the delay before moving; 0 when no gate exists for
    /// the current level.
    /// </summary>
    float CloseGates()
    {
		Player.instance.SetJumpEnabled(enablePlayerJump);
        
		if(m_frontGate != null)
		{
			m_frontGate.SetActive(true);
		}

		//The gates are closing, we need to wait for them to end
		if(topGate != null && liftUp)
		{
			topGate.StartAnimating(true);
			return topGate.duration;
		}
		else if(bottomGate != null && !liftUp)
		{
			bottomGate.StartAnimating(true);
			return bottomGate.duration;
		}
		return 0f;
	}

	void OpenGates()
	{
		Player.instance.SetJumpEnabled(true);

		if(m_frontGate != null)
		{
			m_frontGate.SetActive(false);
		}

		if(topGate != null && liftUp)
			topGate.StartAnimating();
		if(bottomGate != null && !liftUp)
			bottomGate.StartAnimating();
	}

	bool SomethingIsAnimating()
	{
		if(lift.IsAnimating())
			return true;
		if(topGate != null && topGate.IsAnimating())
			return true;
		if(bottomGate != null && bottomGate.IsAnimating())
			return true;
		
		return false;
	}
	
	public void AnimationDone(SimpleAnimator animator)
	{
		if(animator == lift)
		{
			Sound.PlaySound("elevator_move_end", gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () {
		SetupLights();
		if (lift.IsAnimating())
		{
			for (int i = 0; i < buttonLights.Length; i++)
			{
                // t runs 0 to 1 every π/2 s. With base 2 and t 0.5, the target is 1; Lerp with
                // deltaTime*5 smooths the step.
                var t = Mathf.Abs(Mathf.Sin(Time.time * 2.0f));
                var targetIntensity = startLightIntensity - t * startLightIntensity;
				if(buttonLights[i] != null)
				buttonLights[i].intensity = Mathf.Lerp(buttonLights[i].intensity, targetIntensity, Time.deltaTime * 5);
                if (buttonEmis != null && i < buttonEmis.Length && buttonEmis[i] != null && buttonEmis[i].material != null)
                {
                    buttonEmis[i].material.SetColor("_EmissionColor", Color.white * targetIntensity);
                }
            }

			// Started once per movement and kept until the lift stops.
			if(moveSound == null)
            {
                moveSound = Sound.PlaySound("elevator_move", gameObject);
            }
        }
		else
        {
            // Eases back until within 99% of the base; emission never drops below white because of
            // the max with 1.
            if (buttonLights.Length > 0 && buttonLights[0].intensity < startLightIntensity * 0.99f)
            {
                for (int i = 0; i < buttonLights.Length; i++)
                {
                    buttonLights[i].intensity = Mathf.Lerp(buttonLights[i].intensity, startLightIntensity, Time.deltaTime * 2);
                    if (buttonEmis[i] != null)
                    buttonEmis[i].material.SetColor("_EmissionColor", Color.white * Mathf.Max(buttonLights[i].intensity, 1f));
                }
            }
			if(moveSound != null && moveSound.IsPlaying())
			{
				moveSound.Stop();
				moveSound = null;
			}
        }
	}

	void OnDisable()
	{
		CancelInvoke("MoveLiftDown");
		CancelInvoke("MoveLiftUp");
		CancelInvoke("OpenGates");
		CancelInvoke("GoBack");
		if(moveSound != null && moveSound.IsPlaying())
		{
			moveSound.Stop();
			moveSound = null;
		}
		// Snaps to the liftUp pose. Mid-travel that is the destination, but during a pre-move gate
		// close liftUp has not flipped yet, so that is the origin.
		lift.StopAnimating();
		lift.SetPhase(liftUp == false ? 1 : 0);
		if(topGate != null)
			topGate.SetPhase(liftUp == false ? 0 : 1);
		if(bottomGate != null)
			bottomGate.SetPhase(liftUp == false ? 1 : 0);
    }
}
