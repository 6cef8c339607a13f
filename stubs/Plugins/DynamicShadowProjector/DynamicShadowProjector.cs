// Stand-in of Dynamic Shadow Projector: the game's files name only its namespace.
namespace DynamicShadowProjector {
	static class NamespaceMarker { }
}
