/*
 * Runs a fan puzzle that exists in two dimensions. Gravity-gun hits on the light-world fan make it
 * shake. In the dark world, the fan breaks on a direct hit, or when objects are pushed fast enough
 * through propelArea and the big clang has run for over three seconds; either way ShakeAndBreak
 * hides the fan, launches the loose pieces, shows sparks, disables playerBlocker and autosaves.
 * InitPersistent must run before Update and Load, since it caches the shake animators and the
 * starting transforms that Load uses to reset the pieces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LabPuzzle : MonoBehaviour, IPersistent
{
	public GameObject darkWorldExhaustFan;
	public GameObject lightWorldExhaustFan;
	public GravityGunController darkDimensionGravityGun;
	public GravityGunController lightDimensionGravityGun;
    public SimpleAnimator smallClang;
	public SimpleAnimator bigClang;
	/// <summary>
	/// Time at which smallClang gave way to bigClang; Break is requested once more than 3 seconds
	/// have passed since then while objects keep being pushed.
	/// </summary>
	float bigClangingStartTime;
	AnimateLocalPosition darkWorldFanShake;
	AnimateLocalPosition lightWorldFanShake;
	/// <summary>
	/// The light-world fan shakes while less than 0.5 seconds have passed since this time.
	/// </summary>
	float lastFanHitTime;
	public GameObject[] piecesToBreakOff;
	public Transform[] breakOffPiecePositions;
	public GameObject sparks;
	public DimensionItem darkDimension;
	
	Room lab;
	
	bool fanBrokenOff = false;
	bool breaking = false;
	/// <summary>
	/// Hits are handled only when the gun's last collider changes, so holding on one object counts
	/// once; dimension changes reset this to null so a fresh hit on the same collider counts again.
	/// </summary>
	Collider prevGGCollider;
	
	/// <summary>
	/// Also scales the launch impulse, so the velocity change equals the unscaled vector: forward
	/// speed of 9 to 10 units per second plus up to 0.8 of random spread.
	/// </summary>
	const float BROKEN_PIECE_MASS = 8.1f;

	public AreaTracker propelArea;
	
	public void InitPersistent()
	{
		darkWorldFanShake = darkWorldExhaustFan.GetComponent<AnimateLocalPosition>();
		lightWorldFanShake = lightWorldExhaustFan.GetComponent<AnimateLocalPosition>();
		Singleton<DimensionManager>.instance.AddDimensionChangeCallback(DimensionChanged);
		
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			DarkBaseEntered();
		}
		else 
		{
			LightBaseEntered();
		}
		
		// Captured once in world space; the unbroken branch of Load puts each piece back to these
		// values.
		pieceDefaultPositions = new Vector3[piecesToBreakOff.Length];
		for (int i=0 ; i<pieceDefaultPositions.Length ; i++)
		{
			pieceDefaultPositions[i] = piecesToBreakOff[i].transform.position;
		}
		
		pieceDefaultRotations = new Vector3[piecesToBreakOff.Length];
		for (int i=0 ; i<pieceDefaultRotations.Length ; i++)
		{
			pieceDefaultRotations[i] = piecesToBreakOff[i].transform.eulerAngles;
		}
		
		Singleton<SaveManager>.instance.AddPersistentObject(this);
	}
	
	void Start()
	{
		DebugInputManager.RequestKeyCode(KeyCode.F, this, KeyCode.LeftShift, "Break off Lab fan");
	}
	
	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}
	
	public void DimensionChanged(DimensionManager.Dimension newDimension)
	{
		if (newDimension == DimensionManager.Dimension.DARK)
		{
			DarkBaseEntered();
		}
		else 
		{
			LightBaseEntered();
		}
	}
	
	/// <summary>
	/// Turns off the other dimension's gun so only the current one can hold objects.
	/// </summary>
	void DarkBaseEntered()
	{
		lightDimensionGravityGun.SetGun(false);
		prevGGCollider = null;
	}
	
	void LightBaseEntered()
	{
		darkDimensionGravityGun.SetGun(false);
		prevGGCollider = null;
	}

	void Update()
	{	
		GravityGunController gg = GetCurrentGravityGun();
		// Reacts only on a change of hit collider, not on every frame the same collider stays hit.
		if (gg.lastHitCollider != prevGGCollider)
		{
			if (gg.lastHitCollider != null)
			{
				if (gg == lightDimensionGravityGun) 
				{
					if (lightWorldFanShake != null && gg.lastHitCollider.gameObject == lightWorldExhaustFan)
					{
						lastFanHitTime = Time.time;
					}
				}
				else if (gg.lastHitCollider.gameObject == darkWorldExhaustFan && !fanBrokenOff)
				{
					// Passing true marks the break as done by the gravity gun, which sets
					// StatsTracker.fanRemoved when it completes.
					Break(true);
				}
			}
			prevGGCollider = gg.lastHitCollider;
		}
		
		// Example: a hit at time 10 keeps the light fan shaking until time 10.5, then it stops.
		if (Time.time - lastFanHitTime < 0.5f && !lightWorldFanShake.IsAnimating())
		{
			lightWorldFanShake.StartAnimating();
		}
		else if (Time.time - lastFanHitTime >= 0.5f && lightWorldFanShake.IsAnimating())
		{
			lightWorldFanShake.StopAnimating();
		}

		// Clanging!
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK && !fanBrokenOff)
		{
			// Objects moving faster than about 1.41 units per second (squared speed above 2) with
			// a component along propelArea's forward are pushed back with an impulse of 3; the
			// first such push while smallClang plays swaps to bigClang and starts the timer.
			for (int i=0 ; i<propelArea.gameObjects.Count ; i++)
	  		{
				// Uses the first collider found on the object or its children; objects with no
				// attached rigidbody are skipped.
				Rigidbody rb = propelArea.gameObjects[i].GetComponentInChildren<Collider>().attachedRigidbody;
				if (rb != null)
				{
					if (rb.velocity.sqrMagnitude > 2.0f && Vector3.Dot(propelArea.transform.forward, rb.velocity) > 0.0f)
					{
						if(smallClang.IsAnimating())
						{
							smallClang.StopAnimating();
							bigClang.StartAnimating();
							bigClangingStartTime = Time.time;
						}

						if(bigClang.IsAnimating() && (Time.time - bigClangingStartTime) > 3.0f)
						{
							Break();
						}
							
						rb.AddForce(propelArea.transform.forward * -3.0f, ForceMode.Impulse);
					}
				}
			}
		}
		
		if (lab == null)
		{
			lab = GetComponentInParent<Room>();	
		}

		// Debug shortcut Shift+F forces the break, still subject to the guards in Break.
		if(DebugInputManager.GetKey(KeyCode.F, this, KeyCode.LeftShift))
		{
			Break();
		}
	}
	
	public void Break(bool brokenWithGravityGun = false)
	{
		// breaking blocks a second coroutine while one runs, and the fan can only break in the
		// dark dimension.
		if (!breaking && !fanBrokenOff && Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			StartCoroutine(ShakeAndBreak(brokenWithGravityGun));
		}
	}
	
	IEnumerator ShakeAndBreak(bool brokenWithGravityGun)
	{
		breaking = true;
		
		smallClang.StopAnimating();
		bigClang.StopAnimating();
		darkWorldFanShake.StartAnimating();
		yield return new WaitForSeconds(1.5f);
		
		darkWorldFanShake.StopAnimating();
		
		// The current gun is switched off during the burst and restored to its former state one
		// second after the pieces fly.
		GravityGunController gg = GetCurrentGravityGun();
		bool gunOn = gg.gunEnabled;
		gg.SetGun(false);
		
		darkWorldExhaustFan.SetActive(false);
		foreach (GameObject p in piecesToBreakOff)
		{
			// Pieces sit on the MoveThrough layer while flying out and return to Default three
			// seconds after launch.
			Utils.ChangeLayerForObjectAndChildren(p, "MoveThrough");
		}

		Vector3 blowUpDir = transform.forward;
		float t = 0.0f;
		// Over 0.08 seconds the pieces slide 0.08 × 6 = 0.48 units along forward; Mathf.Min
		// shortens the last step so the total never overshoots.
		while (t < 0.08f)
		{
			foreach (GameObject p in piecesToBreakOff)
			{
				p.transform.parent = darkDimension.transform;
				p.SetActive(true);
				p.transform.position += blowUpDir * Mathf.Min(0.08f-t, Time.deltaTime) * 6.0f;
			}
			
			t += Time.deltaTime;
			yield return null;
		}
		
		// Zeroes any existing motion and sets the mass before the impulse is applied.
		AddRigidbodiesToPieces();
		foreach (GameObject p in piecesToBreakOff)
		{
			p.GetComponent<Rigidbody>().AddForce((blowUpDir * (9.0f + Random.value * 1.0f) + Random.insideUnitSphere * 0.8f) * BROKEN_PIECE_MASS, ForceMode.Impulse);
			p.GetComponent<Rigidbody>().angularVelocity = Random.insideUnitSphere * 10.0f;
		}

		Sound.PlaySound("big_fan_move_heavy", lightWorldExhaustFan, 1.0f);
		
		sparks.SetActive(true);
		breaking = false;
		fanBrokenOff = true;
		playerBlocker.SetActive(false);
		
		if (brokenWithGravityGun)
		{
			StatsTracker.fanRemoved = true;
		}
		
		// Runs after fanBrokenOff is set, so the autosave records the broken state.
		Singleton<SaveManager>.instance.AutoSave();
		
		yield return new WaitForSeconds(1.0f);
		
		gg.SetGun(gunOn);
		
		yield return new WaitForSeconds(2.0f);

		foreach (GameObject p in piecesToBreakOff)
		{
			Utils.ChangeLayerForObjectAndChildren(p, "Default");
		}

		AnalyticsModule.Event("labPuzzleSolved", "playTime", StatsTracker.totalPlayTime);
	}
	
	GravityGunController GetCurrentGravityGun()
	{
		if (Singleton<DimensionManager>.instance.currentDimension == DimensionManager.Dimension.DARK)
		{
			return darkDimensionGravityGun;
		}
		else
		{
			return lightDimensionGravityGun;
		}
	}

	Vector3[] pieceDefaultPositions;
	Vector3[] pieceDefaultRotations;

	public GameObject playerBlocker;
	
	public string GetUniqueID()
	{
		return "Lab_puzzle";
	}
	
	public Dictionary<string,string> GetSaveData()
	{
		Dictionary<string,string> data = new Dictionary<string, string>();
		
		SaveManager.SavePersistentBool(fanBrokenOff, "fanBrokenOff", ref data);

		// Piece transforms are written only once broken, under keys piecepos0, piecerot0,
		// piecepos1 and so on.
		if (fanBrokenOff)
		{
			for (int i=0 ; i<piecesToBreakOff.Length ; i++)
			{
				SaveManager.SavePersistentVector3(piecesToBreakOff[i].transform.position, "piecepos"+i, ref data);
				SaveManager.SavePersistentVector3(piecesToBreakOff[i].transform.eulerAngles, "piecerot"+i, ref data);
			}
		}

		SaveManager.SavePersistentBool(smallClang.IsAnimating(), "smallclang", ref data);	
		SaveManager.SavePersistentBool(bigClang.IsAnimating(), "bigclang", ref data);	
		
		return data;
	}
	
	/// <summary>
	/// Stops and rewinds every animator first, so no animation left over from the current session
	/// survives the load.
	/// </summary>
	public void Load(Dictionary<string,string> data)
	{
		smallClang.StopAnimating();
		smallClang.SetPhase(0.0f);	
		bigClang.StopAnimating();
		bigClang.SetPhase(0.0f);	
		darkWorldFanShake.StopAnimating();
		darkWorldFanShake.SetPhase(0.0f);
		 
		fanBrokenOff = SaveManager.LoadPersistentBool("fanBrokenOff", ref data);
		if (fanBrokenOff)
		{
			darkWorldExhaustFan.SetActive(false);
			
			for (int i=0 ; i<piecesToBreakOff.Length ; i++)
			{
				piecesToBreakOff[i].SetActive(true);
				// Each piece is snapped to its matching breakOffPiecePositions entry, so that
				// array needs at least as many entries as piecesToBreakOff.
				piecesToBreakOff[i].transform.parent = breakOffPiecePositions[i];
				piecesToBreakOff[i].transform.localPosition = Vector3.zero;
				piecesToBreakOff[i].transform.localEulerAngles = Vector3.zero;
			}
			
			AddRigidbodiesToPieces();
			
			sparks.SetActive(true);
			playerBlocker.SetActive(false);
		}
		else
		{
			darkWorldExhaustFan.SetActive(true);
			
			for (int i=0 ; i<piecesToBreakOff.Length ; i++)
			{
				// Unbroken: removes physics and restores the transforms captured in
				// InitPersistent.
				Destroy(piecesToBreakOff[i].GetComponent<Rigidbody>());
				piecesToBreakOff[i].SetActive(false);
				piecesToBreakOff[i].transform.position = pieceDefaultPositions[i];
				piecesToBreakOff[i].transform.eulerAngles = pieceDefaultRotations[i];
			}
			
			sparks.SetActive(false);
			playerBlocker.SetActive(true);
		}

		// smallClang wins if both were saved as playing; bigClang restarts only when smallClang
		// was off.
		if(SaveManager.LoadPersistentBool("smallclang", ref data))
		{
			smallClang.StartAnimating();
		}
		else if(SaveManager.LoadPersistentBool("bigclang", ref data))
		{
			bigClang.StartAnimating();
		}
	}
	
	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}
	
	/// <summary>
	/// Adds a rigidbody only if one is missing, then resets motion and mass; shared by
	/// ShakeAndBreak and Load.
	/// </summary>
	void AddRigidbodiesToPieces()
	{
		foreach (GameObject p in piecesToBreakOff)
		{
			if (p.GetComponent<Rigidbody>() == null)
			{
				p.AddComponent<Rigidbody>();
			}
			
			p.GetComponent<Rigidbody>().velocity = Vector3.zero;
			p.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			p.GetComponent<Rigidbody>().mass = BROKEN_PIECE_MASS;
		}
	}

}
