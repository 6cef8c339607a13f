// Stand-in of the A* Pathfinding Project: the game's files name only its namespace.
namespace Pathfinding {
	static class NamespaceMarker { }
}
