/*
 * Drives a train along a spline by easing its speed toward the gas lever's share of maxSpeed.
 * Engine calls close or open both door pairs. A door change turns on the inside lights once
 * door1's animation time has passed. Stop disables the door triggers and shuts everything down. It
 * then sets stopped, which blocks all later door and engine calls.
 */
using UnityEngine;
using System.Collections;

public class PassengerTrain : MonoBehaviour {

	public AnimateLocalPositionMultiStep door1;
	public AnimateLocalPositionMultiStep door2;
	public AnimateLocalPositionMultiStep door3;
	public AnimateLocalPositionMultiStep door4;

	public GameObject[] doorTriggers;

	private bool leftDoorsOpen;
	private bool rightDoorsOpen;

	public GameObject driveLights;
	public GameObject insideLights;
	public bool driveLightsOnStart;
	public bool insideLightsOnStart;

	public float maxSpeed = 3;

	private float speed = 0f;

	private bool engineOn = false;
	public bool stopped = false;

	public LeverInteraction gas;

	private SplineWalker splineWalker;

	void Start () {
		driveLights.SetActive(driveLightsOnStart);
		insideLights.SetActive(insideLightsOnStart);

		splineWalker = GetComponent<SplineWalker>();
	}

	void Update () {
		if (engineOn) {
			float targetSpeed = gas.GetCompletionPercentage() * maxSpeed;
			// The train speeds up at 0.5 per second and slows down at 0.8 per second. For example,
			// with the lever at 50% and maxSpeed 3 the target is 1.5, which the train reaches from
			// rest in 3 seconds.
			speed = Mathf.MoveTowards(speed, targetSpeed, targetSpeed > speed ? Time.deltaTime * 0.5f : Time.deltaTime * 0.8f);
		} else {
			speed = Mathf.MoveTowards(speed, 0, Time.deltaTime * 0.8f);
		}

		splineWalker.Speed = speed;
	}

	public void SetInsideLights (bool isOn) {
		insideLights.SetActive(isOn);
	}

	public void OpenDoors () {
		SetDoors(true, true);
	}

	public void SetDoors (bool left, bool right) {
		if (!stopped && !locked) {
			if (rightDoorsOpen != right) {
				rightDoorsOpen = right;
				// door1 and door2 form the right side and door3 and door4 the left. Each pair
				// animates only when its side's state actually changes.
				door1.StartAnimating(!rightDoorsOpen);
				door2.StartAnimating(!rightDoorsOpen);
			}
			
			if (leftDoorsOpen != left) {
				leftDoorsOpen = left;
				door3.StartAnimating(!leftDoorsOpen);
				door4.StartAnimating(!leftDoorsOpen);
			}

			if (!insideLights.activeSelf) {
				StartCoroutine(WaitAndSetInsideLights(door1.duration, true));
			}
		}
	}

	public void StartEngine () {
		if (!stopped) {
			driveLights.SetActive(true);
			engineOn = true;

			SetDoors(false, false);
		}
	}

	public void ToggleEngine () {
		if (!stopped) {
			driveLights.SetActive(true);
			engineOn = !engineOn;
			
			if (engineOn) {
				SetDoors(false, false);
			} else {
				SetDoors(true, true);
			}
		}
	}
	
	public void Stop (bool openLeftDoor, bool openRightDoor) {
		for (int i = 0; i < doorTriggers.Length; i++) {
			doorTriggers[i].SetActive(false);
		}

		engineOn = false;
		SetDoors(openLeftDoor, openRightDoor);
		speed = 0;
		splineWalker.Speed = 0;
		driveLights.SetActive(false);
		insideLights.SetActive(false);
		stopped = true;
	}

	/// <summary>
	/// While this is set, SetDoors ignores every request, including those from the engine methods
	/// and Stop.
	/// </summary>
	public bool locked = false;

	IEnumerator WaitAndSetInsideLights (float time, bool on) {
		yield return new WaitForSeconds(time);
		insideLights.SetActive(on);
	}
}
