/*
 * Switches the control room's power on and off and saves it. InitPersistent registers with the
 * save manager and gathers what power drives: the LEDs, lights and reflection probes under the
 * parent, and the interactions inside the door security modules and the security override. It then
 * applies the starting power state. SetElectricity pushes a single flag to all of these and to a
 * global shader value. Load restores power and the reactor hatch position.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControlRoom : Singleton<ControlRoom>, IPersistent
{
	public CraneController crane;
	public Monitor monitor;
	/// <summary>
	/// Lights under the parent object, minus any listed in ignoreLights; filled once in
	/// InitPersistent.
	/// </summary>
	List<Light> lights = new List<Light>();
	List<GeneralInteraction> interactions = new List<GeneralInteraction>();
	LedLight[] leds;
	public Light[] ignoreLights;
	public GameObject computerNoise;
	public bool electricityOn = false;
	ReflectionProbe[] reflectionProbes;
	public AnimateLocalRotation reactorHatch;
	public GeneralInteraction hatchHandle;

	public void InitPersistent ()
	{
		Singleton<SaveManager>.instance.AddPersistentObject (this);

		// Only disable the GeneralInteraction as long as power is not on
		leds = (transform.parent.GetComponentsInChildren<LedLight> ());
		// Interactions from every security module are collected so that SetElectricity can disable
		// them while power is off.
		foreach (DoorSecurityModule securityModule in gameObject.GetComponentsInChildren<DoorSecurityModule>()){
			GeneralInteraction[] inter = securityModule.GetComponentsInChildren<GeneralInteraction>();
			for(int i = 0; i < inter.Length; i++){
				interactions.Add(inter[i]);
			}
		}

		// A DoorSecurityOverride must exist below this object, or securityOverride is null and the
		// next line throws.
		DoorSecurityOverride securityOverride = gameObject.GetComponentInChildren<DoorSecurityOverride>();
		GeneralInteraction[] securityOverrideIntr = securityOverride.GetComponentsInChildren<GeneralInteraction>();
		for(int i = 0; i < securityOverrideIntr.Length; i++){
			interactions.Add(securityOverrideIntr[i]);
		}

		//LightsCursor
		Light[] cursor = transform.parent.GetComponentsInChildren<Light> ();
		// Linear membership test against ignoreLights; a light listed there is never toggled by
		// SetElectricity or SetLights.
		for (int i = 0; i < cursor.Length; i++) {
			bool ignore = false;
			for (int j = 0; j < ignoreLights.Length; j++) {
				if (cursor [i] == ignoreLights [j])
					ignore = true;
			}
			if (!ignore) {
				lights.Add (cursor [i]);
			}
		}

		reflectionProbes = transform.parent.GetComponentsInChildren<ReflectionProbe> ();

		// Toggle interactables and visuals to match starting state
		SetElectricity(electricityOn);
	}
	
	void Start ()
	{
		// Right Shift + C toggles power through the debug input manager.
		DebugInputManager.RequestKeyCode (KeyCode.C, this, KeyCode.RightShift, "N/A");
	}

	void Update ()
	{
		if (DebugInputManager.GetKeyDown (KeyCode.C, this, KeyCode.RightShift))
			SetElectricity (!electricityOn);
	}

	/// <summary>
	/// Needs InitPersistent to have run first, since leds and reflectionProbes are only filled
	/// there.
	/// </summary>
	public void SetElectricity (bool on)
	{
		electricityOn = on;
		crane.SetPower(on);
		monitor.powered = electricityOn;
		if (computerNoise != null)
			computerNoise.SetActive (on);
		foreach (Light l in lights) {
			l.gameObject.SetActive (electricityOn);
		}
		foreach (LedLight l in leds)
			l.SetPower (on);
		foreach (GeneralInteraction g in interactions)
			g.disabled = !on;
		// Reflection probes
		foreach (ReflectionProbe r in reflectionProbes)
			r.enabled = on;
		// TV noise
		Shader.SetGlobalFloat ("_TVNoiseMultiplier", on ? 1f : 0f);
	}

	/// <summary>
	/// Lights and probes come on only if power is also on, e.g. SetLights(true) while electricityOn
	/// is false leaves them off.
	/// </summary>
	public void SetLights (bool on)
	{
		foreach (Light l in lights)
			l.gameObject.SetActive (on && electricityOn);
		// Reflection probes
		foreach (ReflectionProbe r in reflectionProbes)
			r.enabled = on && electricityOn;
	}

	public string GetUniqueID ()
	{
		return "ControlRoom";
	}

	public Dictionary<string, string> GetSaveData ()
	{
		Dictionary<string, string> ret = new Dictionary<string, string> ();
		SaveManager.SavePersistentBool (electricityOn, "electricityOn", ref ret);
		if (reactorHatch != null)
			SaveManager.SavePersistentBool(reactorHatch.GetAnimationPhase () > 0.9f, "hatchOpen", ref ret);
		return ret;
	}
	
	public void Load (Dictionary<string, string> data)
	{
		electricityOn = SaveManager.LoadPersistentBool ("electricityOn", ref data);
		SetElectricity (electricityOn);

		// An open hatch is snapped to phase 1 and its handle made unselectable, so it cannot be
		// worked again after loading.
		bool open = SaveManager.LoadPersistentBool ("hatchOpen", ref data);
		if (reactorHatch != null) {
			reactorHatch.SetPhase (open ? 1f : 0f);
		}
		else {
			Debug.LogError ("No reactor hatch assigned!", gameObject);
		}

		if (hatchHandle != null) {
			hatchHandle.selectable = !open;
		}
		else {
			Debug.LogError ("No reactor hatch handle assigned!", gameObject);
		}
	}
	
	public MonoBehaviour GetMonoBehaviour ()
	{
		return this;
	}
}
