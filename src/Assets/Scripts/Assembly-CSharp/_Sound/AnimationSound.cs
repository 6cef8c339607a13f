/// <summary>
/// Sound subclass that declares no members of its own.
/// </summary>
public class AnimationSound : Sound
{
}
