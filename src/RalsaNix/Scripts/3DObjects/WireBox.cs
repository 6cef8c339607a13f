/*
 * A wire puzzle. Each toggle flips one wire and compares every wire with combination; a full match
 * sends message to targetObject and records an analytics event with the total play time. Start
 * either randomizes the wires, never leaving them already solved, or applies initialState when its
 * length equals the number of wires.
 */
using UnityEngine;

public class WireBox : MonoBehaviour {

	public WireBoxWire[] wires;

	public bool randomizeAtStart = false;

	public bool[] initialState;

	/// <summary>
	/// Read by index for every wire, so it needs at least as many entries as wires.
	/// </summary>
	public bool[] combination;

	public GameObject targetObject;

	public string message;

	bool triggered;

	public bool triggerOnce = true;

	void Start()
	{
		if (randomizeAtStart)
		{
			RandomizeWires();
		}
		else if (initialState != null && initialState.Length == wires.Length)
		{
			for(int i = 0; i < wires.Length; i++)
			{
				wires[i].SetConnected(initialState[i]);
			}
		}
	}

	public void ToggleWire1()
	{
		ToggleWire(0);
	}

	public void ToggleWire2()
	{
		ToggleWire(1);
	}

	public void ToggleWire3()
	{
		ToggleWire(2);
	}

	public void ToggleWire4()
	{
		ToggleWire(3);
	}

	public void ToggleWire5()
	{
		ToggleWire(4);
	}

	void ToggleWire(int i)
	{
		wires[i].Toggle();
		CheckCombination();
	}

	void RandomizeWires()
	{
		foreach (WireBoxWire wire in wires)
		{
			// Each wire is connected with probability one half.
			wire.SetConnected(Random.value < 0.5f);
		}
		if (MatchesCombination())
		{
			// Re-rolls until the result differs from the combination; with 3 wires each roll
			// matches with chance 1/8.
			RandomizeWires();
		}
	}

	bool MatchesCombination()
	{
		for (int i = 0; i < wires.Length; i++)
		{
			if (wires[i].connected != combination[i])
			{
				return false;
			}
		}
		return true;
	}

	bool CheckCombination()
	{
		for (int i = 0; i < wires.Length; i++)
		{
			if (wires[i].connected != combination[i])
			{
				return false;
			}
		}
		// triggered is set only after a full match. With triggerOnce off, every toggle that lands
		// on the combination sends the message again.
		if (triggered && triggerOnce)
		{
			return false;
		}
		triggered = true;
		Debug.Log("The combination is now correct. Great things will happen!");
		// The analytics event is recorded only when the message is actually sent.
		if (targetObject != null && message != null)
		{
			targetObject.SendMessage(message);
			AnalyticsModule.Event("wireBoxOpened", "playTime", StatsTracker.totalPlayTime);
		}
		else Debug.LogError("Wirebox target object and message not set!");
		return true;
	}
}
