// The kinds of book BookGenerator makes.
public enum BookType {
	NONE,
	REGULAR,
	RESEARCH,
	THIN
}
