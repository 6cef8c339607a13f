/*
 * Runs a microwave. Heating starts only when the knob is above 1% of its range, a button is held
 * down and the door hinge is under 2 degrees. While heating, the knob sets the remaining time,
 * which counts down and is written back to the knob. An open door or an empty timer stops the run
 * and ejects every button. Each run also spins the plate, puts looping steam on the contents or
 * plays sparks if metal is inside, and polls the contents each second. Only the timer is saved.
 * InitPersistent must run before Update, because it fetches doorHinge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Microwave : MonoBehaviour, IPersistent {
	/// <summary>
	/// Its completion percentage (0–1) times maxTime gives the timer, so 0.5 gives 30 s.
	/// </summary>
	public WheelInteraction knob;
	public GeneralInteraction[] buttons;

	public GameObject internalLight;
	public Rigidbody plate;
	public PhysicsForceInteraction door;
	private HingeJoint doorHinge;

	public AreaTracker contentsTracker;
	private List<ParticleSystem> steamEffects = new List<ParticleSystem>();

	private bool isHeating = false;
	/// <summary>
	/// Required by StartHeating, and cleared whenever all buttons are ejected.
	/// </summary>
	private bool anyButtonDown = false;

	public ParticleSystem sparks;

	private float timer = 0f;
	private const float timeRate = 1f; // How much faster should the timer tick down?
	private const float maxTime = 60f; // How long can the microwave run for?
	private float timeHeated = 0;
	/// <summary>
	/// The door counts as closed only below this hinge angle, in both StartHeating and Update.
	/// </summary>
	private const float validHingeAngle = 2f;
	private const float validKnobPercentage = 0.01f; // How far up should the knob be before the microwave will turn on?

	public Sound soundOn;
	private Sound.SoundRef sparkSound;

	private string saveId;
	public string GetUniqueID () {
		return saveId;
	}

	public Dictionary<string, string> GetSaveData () {
		Dictionary<string, string> data = new Dictionary<string, string>();

		SaveManager.SavePersistentFloat(timer, "timer", ref data);

		return data;
	}

	/// <summary>
	/// StopHeating ends any run in progress. With time restored, Update keeps retrying
	/// StartHeating, which still needs a button down and a closed door.
	/// </summary>
	public void Load (Dictionary<string, string> data) {
		timer = SaveManager.LoadPersistentFloat("timer", ref data);

		StopHeating();
	}

	public MonoBehaviour GetMonoBehaviour () {
		return this;
	}

	public void InitPersistent () {
		saveId = "microwave_" + SaveManager.CreateIDForStaticGameObject(this.gameObject);
		Singleton<SaveManager>.instance.AddPersistentObject(this);

		doorHinge = door.GetComponent<HingeJoint>();
	}

	private Room parentRoom;

	void Start () {
		parentRoom = GetComponentInParent<Room>();
	}

	void OnDestroy () {
		SaveManager.RemovePersistentObject(this);
	}

	void Update () {
		if (isHeating && doorHinge.angle > validHingeAngle) {
			StopHeating();
		} else if (isHeating) {
			// The knob is the source of truth: the timer is re-read every frame, so turning the
			// knob mid-run changes the remaining time. When the knob is still, the countdown is
			// written back so the knob visibly winds down.
			timer = knob.GetCompletionPercentage() * maxTime;

			if (knob.IsStopped()) {
				timer -= timeRate * Time.deltaTime;
				knob.SetValue(timer / maxTime);
			}

			timeHeated += Time.deltaTime;

			if (timer <= 0) {
				StopHeating();
			}
		} else {
			// With time left, this retries each frame; StartHeating's conditions decide whether
			// the run begins.
			if (timer > 0) {
				StartHeating();
			}
		}

		// Restarts the spark sound each time it ends, but only while sparks play and the room is
		// active.
		if (parentRoom != null && parentRoom.IsActive() && sparks.isPlaying) {
			if (sparkSound == null || !sparkSound.IsPlaying()) {
				sparkSound = Sound.PlaySound("microwave_sparkle", gameObject);
			}
		}
	}

	void FixedUpdate () {
		if (isHeating) {
			// 10 degrees per second about the plate's local z axis.
			Quaternion rotation = Quaternion.Euler(10f * Vector3.forward * Time.deltaTime);
			plate.MoveRotation(plate.rotation * rotation);
		}
	}

	void KnobValueUpdate () {
		timer = knob.GetCompletionPercentage() * maxTime;

		if (!isHeating) {
			StartHeating();
		}
	}

	private void StartHeating () {
		// All three conditions must hold, or nothing changes.
		if (knob.GetCompletionPercentage() > validKnobPercentage && anyButtonDown && doorHinge.angle < validHingeAngle) {
			isHeating = true;
			internalLight.SetActive(true);
			timeHeated = 0;

			Sound.PlaySound("microwave_start", gameObject);
			soundOn.Play();

			// Started by name so StopHeating can stop it by the same name.
			StartCoroutine("CheckHeatedObjects");

			bool spark = false;
			// The spark flag is never reset inside this loop. Objects listed before the first
			// metal one get steam, and none after it do.
			foreach (GameObject gameObject in contentsTracker.gameObjects) {
				if (gameObject != null) {
					Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();

					if (colliders != null) {
						foreach (Collider collider in colliders) {
							// Metal is detected by the physic material's name containing "Metal".
							if (collider != null && collider.material.name.Contains("Metal")) {
								sparks.Play();
								spark = true;
								break;
							}
						}
					}

					if (!spark) {
						// The steam loops and is parented to the object, so it follows it. It is
						// kept in steamEffects so its looping can be switched off later.
						GameObject steamObject = Instantiate(Resources.Load("Prefabs/Effects/Microwave Steam")) as GameObject;
						ParticleSystem steam = steamObject.GetComponent<ParticleSystem>();

						steam.loop = true;

						Utils.SetParent(steamObject, gameObject);
						steamEffects.Add(steam);
					}
				}
			}
		}
	}

	IEnumerator CheckHeatedObjects () {
		bool exploded = false;

		// Checks the tracked contents once per second for as long as heating lasts.
		while (isHeating && !exploded) {
			yield return new WaitForSeconds(1f);

			foreach (GameObject go in contentsTracker.gameObjects) {
				if (go != null && go.activeSelf) {
					if (timeHeated > 5f && go.name.Equals("PROP_Oxygen_tank_small")) {
					}
				}
			}
		}

		// Resets each steam system and turns off looping so it finishes instead of repeating.
		foreach (ParticleSystem steam in steamEffects) {
			steam.time = 0f;
			steam.loop = false;
		}
	}

	// Handles the brightness effect when the air tanks explode
	IEnumerator ExplosionBrightnessEffect () {
		// Brightness rises from 0 to 1 over one second while the player is dead, and returns to 0
		// once alive.
		float brightness = 0f;
		while (!Player.instance.IsAlive()) {
			brightness = Mathf.MoveTowards(brightness, 1f, Time.deltaTime);
			Player.instance.SetBrightness(brightness);
			yield return null;
		}
		Player.instance.SetBrightness(0f);
	}

	/// <summary>
	/// The isHeating guard makes repeated calls harmless. Ejecting the buttons means a new run
	/// needs a fresh press.
	/// </summary>
	private void StopHeating () {
		if (isHeating) {
			isHeating = false;
			internalLight.SetActive(false);
			timeHeated = 0;

			EjectAllButtons();

			if (parentRoom != null && parentRoom.IsActive()) {
				Sound.PlaySound("microwave_ready", gameObject);
			}

			if (soundOn.IsPlaying()) {
				soundOn.Stop();
			}

			StopCoroutine("CheckHeatedObjects");
			sparks.Stop();
		}
	}

	/// <summary>
	/// Behaves like radio buttons: the other pressed buttons pop out, then this button's state
	/// decides whether to start or stop. buttonIndex must be below buttons.Length.
	/// </summary>
	private void PressButton (int buttonIndex) {
		// Eject other buttons.
		for (int i = 0; i < buttons.Length; i++) {
			if (i != buttonIndex && buttons[i].IsPressed()) {
				buttons[i].ButtonAction(false, false);
			}
		}

		if (buttons[buttonIndex].IsPressed()) {
			anyButtonDown = true;
			StartHeating();
		} else {
			anyButtonDown = false;
			StopHeating();
		}
	}

	private void EjectAllButtons () {
		for (int i = 0; i < buttons.Length; i++) {
			if (buttons[i].IsPressed()) {
				buttons[i].ButtonAction(false, false);
			}
		}

		anyButtonDown = false;
	}

	// UnityEvents don't seem to support indices, so this is a workaround.
	public void PressButton0 () {
		PressButton(0);
	}

	public void PressButton1 () {
		PressButton(1);
	}

	public void PressButton2 () {
		PressButton(2);
	}

	public void PressButton3 () {
		PressButton(3);
	}

	public void PressButton4 () {
		PressButton(4);
	}

	public void PressButton5 () {
		PressButton(5);
	}
}
