// The highlight pass: the HighlightObjects drawn highlighted this frame.
using System.Collections.Generic;

public static class Highlight {
	public static List<HighlightObject> highlightObjects = new List<HighlightObject>();
}
