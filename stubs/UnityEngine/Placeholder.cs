// Placeholder of the engine stand-in until its types land.
namespace UnityEngine { }
