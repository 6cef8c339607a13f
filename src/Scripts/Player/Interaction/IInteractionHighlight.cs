// The game's interaction highlighting: whatever draws an interaction's highlight at a given power (0..1).
public interface IInteractionHighlight {
	void DrawHighlight(float highlightPower);
}
