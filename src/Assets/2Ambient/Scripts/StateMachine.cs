// A state machine of named states: the current state and the time spent in it.
using UnityEngine;

public class State {
	public string id;
	public float startTime;

	public State(string id, float startTime) {
		this.id = id;
		this.startTime = startTime;
	}
}

public class StateMachine : MonoBehaviour {
	public State Current = new State(string.Empty, 0f);

	// Enters the state; entering the current state again restarts its time only when restart is set.
	public void Set(string id, bool restart) {
		if (Current.id == id && !restart)
			return;
		Current = new State(id, Time.time);
	}

	public float StateTime() {
		return Time.time - Current.startTime;
	}

	// True in the frame in which the time in the current state reaches time.
	public bool StatePassedTime(float time) {
		float t = StateTime();
		return t - Time.deltaTime < time && t >= time;
	}
}
