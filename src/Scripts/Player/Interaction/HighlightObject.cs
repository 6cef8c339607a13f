// The highlight of one renderer (or sprite): while added, it stands in Highlight.highlightObjects with its colour and texture.
using UnityEngine;

public class HighlightObject : MonoBehaviour {
	public Color color = Color.white;
	public Texture mainTexture;

	public void AddHighlight() {
		if (!Highlight.highlightObjects.Contains(this))
			Highlight.highlightObjects.Add(this);
	}

	public void RemoveHighlight() {
		Highlight.highlightObjects.Remove(this);
	}

	void OnDisable() {
		RemoveHighlight();
	}
}
