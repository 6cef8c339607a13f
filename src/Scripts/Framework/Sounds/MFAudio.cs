// The game's audio namespace that five scripts import; its classes (Sound, SoundRef, …) stand in the global namespace.
namespace MFAudio { }
