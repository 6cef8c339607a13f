// The Rama questionnaire of a new game: shows its questions one at a time, each answered through an "Answer" message, then sends the player to the landing pod.
using UnityEngine;

public class RamaQuestionaire : Singleton<RamaQuestionaire> {
	public GameObject[] questions;
	private int current = -1;

	public void StartQuestionaire() {
		foreach (GameObject q in questions)
			q.SetActive(false);
		current = -1;
		Answer();
	}

	// Sent by the answers' PlayerInteraction callbacks.
	void Answer() {
		if (current >= 0 && current < questions.Length)
			questions[current].SetActive(false);
		current++;
		if (current < questions.Length)
			questions[current].SetActive(true);
		else
			SceneLoader.LoadScene("LandingPod", 2, "landing_pod_screen", 3);
	}
}
