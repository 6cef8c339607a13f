/*
 * Drives an exercise bike whose two cranks turn together half a turn apart. Pedalling turns into
 * saved mileage, a km and kcal readout, a sound whose pitch follows cadence, and a light whose
 * power can switch on an arcade game. Update picks the crank being turned or still spinning,
 * mirrors it onto the other crank, and stores that frame's angle change in angleFrameChange.
 * FixedUpdate reads that value to raise or drain providedPower. InitPersistent must run before the
 * counter text and power are set, and mileage is saved under the same "milage" key that Load
 * reads.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ExerciseBike : MonoBehaviour, IPersistent 
{
	public WheelInteraction leftCrank;
	public Transform leftPedal;
	public WheelInteraction rightCrank;
	public Transform rightPedal;
	public float mileage;
	public Text mileageCounter;
	
	/// <summary>
	/// Null while silent: it is created on the first pedalling frame and dropped when pedalling
	/// stops, so a new sound is requested next time.
	/// </summary>
	private Sound.SoundRef sound;
	
	[Header("Power Output")]
	public Light providePower;
	public MeshRenderer lightEmission;
	public float powerIntensityIncreaseSpeed=0.9f;
	public float powerIntensityDecreaSESpeed=0.03f;
	private float providedPower;
	public float minPowerIntersity;
	public float maxPowerIntensity;
	
	public ArcadeGame arcadeGame;

	
	private string saveId;
	/// <summary>
	/// Value for the Y key: it rises by 0.1 on each press and wraps back into the 0..1 range.
	/// </summary>
	private float v;
	/// <summary>
	/// Angle change of the driving crank in the latest Update, and zero when neither crank moves;
	/// FixedUpdate uses it as the pedalling signal.
	/// </summary>
	private float angleFrameChange;

	public string GetUniqueID()
	{
		return saveId;
	}

	public Dictionary<string, string> GetSaveData()
	{
		Dictionary<string, string> data = new Dictionary<string, string>();
		SaveManager.SavePersistentFloat(mileage, "milage", ref data);
		
		return data;
	}

	public void Load(Dictionary<string, string> data)
	{
		mileage = SaveManager.LoadPersistentFloat("milage", ref data);
		mileageCounter.text = GetMileageText();

	}

	public MonoBehaviour GetMonoBehaviour()
	{
		return this;
	}

	public void InitPersistent()
	{
		// Built from a fixed prefix and SaveManager's ID for this static object, so each bike in a
		// scene saves separately.
		saveId = "exercisebike_"
			+ SaveManager.CreateIDForStaticGameObject(gameObject);
		
		
		Singleton<SaveManager>.instance.AddPersistentObject(this);
		// Sets the right crank 180 degrees from the left before any input arrives.
		UpdateOtherCrankRotation(leftCrank);

		mileage = 0.0f;
		
		mileageCounter.text = GetMileageText();
		
		providedPower = minPowerIntersity;
	}

	void OnDestroy()
	{
		SaveManager.RemovePersistentObject(this);
	}

	void UpdateOtherCrankRotation(WheelInteraction from)
	{
		// The crank that is not the source copies the source's state offset by 180 degrees, which
		// keeps the pedals opposite.
		WheelInteraction to = (from == leftCrank) ? rightCrank : leftCrank;
		to.CopyState(from, 180.0f);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Y))
		{
			leftCrank.SetValue(v);
			v += 0.1f;
			if (v > 1.0f) v -= 1.0f;
			
			UpdateOtherCrankRotation(leftCrank);
		}
			
		
		float angle = 0.0f;
		// The left crank wins when both move, and the other crank's velocity is zeroed so only one
		// crank drives at a time.
		if (leftCrank.IsInteracting() || leftCrank.GetVelocity() != 0.0f)
		{
			UpdateOtherCrankRotation(leftCrank);
			rightCrank.SetVelocity(0.0f);
			angle = leftCrank.GetAngleChange();
		}
		else if (rightCrank.IsInteracting() || rightCrank.GetVelocity() != 0.0f)
		{
			UpdateOtherCrankRotation(rightCrank);
			leftCrank.SetVelocity(0.0f);
			angle = rightCrank.GetAngleChange();
		}
			
		
		angleFrameChange=angle;

		// Example: an angle change of 360 adds 0.0072 to mileage.
		mileage += Mathf.Abs(angle) * 0.00002f;
		
		// The threshold scales with frame time, so it means turning faster than 0.05 per second at
		// any frame rate.
		if (Mathf.Abs(angle) > 0.05f * Time.deltaTime)
		{
			mileageCounter.text = GetMileageText();

			if (this.sound == null)
				this.sound = Sound.PlaySound("exercise_bike", gameObject, 0.1f, 0.5f);
			else if (!this.sound.IsPlaying())
			{
				this.sound.Play();
				this.sound.SetVolume(0.1f);
				this.sound.SetPitch(0.5f);
			}

			// Example: 100 in a 0.02 s frame gives vel 5000 and pitch 20, so the desired pitch is
			// clamped to 1.0; a slow crank gives 0.5, and the pitch moves toward the target at 2
			// per second.
			float vel = Mathf.Abs(angle) / Time.deltaTime;
			float pitch = vel / 250;
			
			float pitchDesired = Mathf.Clamp(0.5f + pitch, 0.5f, 1.0f);
			this.sound.SetPitch(Mathf.MoveTowards(this.sound.GetPitch(), pitchDesired, Time.deltaTime * 2));

			// Volume follows the current pitch: 0.5 gives silence and 1.0 gives 0.8, so the sound
			// fades in as pedalling speeds up.
			this.sound.SetVolume(Mathf.Clamp01((this.sound.GetPitch() - 0.5f) / 0.5f * 0.8f));
		}
		else
		if (this.sound != null && this.sound.IsPlaying())
		{
			this.sound.Stop();
			this.sound = null;
		}

    }

	void FixedUpdate()
	{
		if (arcadeGame != null || providedPower != 0.0f)
		{

			// When idle, the intensity is the stored power clamped to the light range. While
			// pedalling, it is replaced by a flicker of 85 to 100 percent of power.
			float intensityTEMP = Mathf.Clamp(providedPower, minPowerIntersity, maxPowerIntensity);
			if (angleFrameChange > 0 || angleFrameChange < 0)
			{
				// In FixedUpdate, Time.deltaTime returns the fixed timestep, so power changes at
				// these speeds per second.
				providedPower += powerIntensityIncreaseSpeed * Time.deltaTime;
				intensityTEMP = providedPower * UnityEngine.Random.Range(0.85f, 1f);
				}
			else
			{
				providedPower -= powerIntensityDecreaSESpeed * Time.deltaTime;

			}

			if (providePower != null)
			{
				providePower.intensity = Mathf.Clamp(Mathf.Lerp(providedPower, intensityTEMP, Mathf.Clamp01(Time.deltaTime * 10)), minPowerIntersity,  maxPowerIntensity);
				

				if (lightEmission != null)
				{
					lightEmission.material.SetColor("_EmissionColor", 
						providePower.color * intensityTEMP);
				}
			}
			
			// Example: with maxPowerIntensity 4, power reaching 3.6 presses the game's power
			// button while its state is off.
			if (arcadeGame != null && providedPower >= maxPowerIntensity * 0.9f && arcadeGame.gameState == ArcadeGame.ArcadeGameState.off)
				arcadeGame.PowerButton();
			
			
			// Power may build to twice the maximum, and this reserve keeps the clamped light at
			// full for a while after pedalling stops.
			providedPower = Mathf.Clamp(providedPower, minPowerIntersity, maxPowerIntensity * 2f);

		}
	}
	

	void LateUpdate()
	{
		// Pedals face world up, with their up axis taken from the crank parent, so they stay level
		// as the crank turns.
		leftPedal.rotation = Quaternion.LookRotation(Vector3.up, leftCrank.transform.parent.up);
		rightPedal.rotation = Quaternion.LookRotation(Vector3.up, rightCrank.transform.parent.up);
		
		Vector3 eulerA = leftPedal.localEulerAngles;
		// Each side uses a different frequency and amplitude, so the two pedals do not wobble in
		// step.
		eulerA.x += Mathf.Sin(Mathf.PI*2.0f * leftCrank.GetCompletionPercentage()*1.9f) * 11.3f;
		leftPedal.localEulerAngles = eulerA;
		
		eulerA = rightPedal.localEulerAngles;
		eulerA.x += Mathf.Sin(Mathf.PI*2.0f * rightCrank.GetCompletionPercentage()*2.3f) * 10.9f;
		rightPedal.localEulerAngles = eulerA;
	}
	
	string GetMileageText()
	{
		// Calories are 0.11 per unit of mileage plus a sine term of up to ±3, floored at zero;
		// mileage 10 gives 1.1 − 1.63, which shows as 0 kcal.
		return Math.Round(mileage, 1) + " km\n" + Math.Round(Mathf.Max(0, 0.11f * mileage + Mathf.Sin(mileage) * 3.0f), 1) + " kcal";
 
	}
}
