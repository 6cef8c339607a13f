// What kind of item a Collectable is, for its highlight.
public enum ITEMTYPE {
	NONE,
	QUEST,
	STORY
}
