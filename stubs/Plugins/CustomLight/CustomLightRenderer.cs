// Stand-in for the area-light renderer of the CustomLight library; it subclasses the game's Singleton<T>,
// so src/Assembly-CSharp.csproj compiles it into the game's assembly (as Unity compiles plug-in scripts beside the game's).
public class CustomLightRenderer : Singleton<CustomLightRenderer> {
}
