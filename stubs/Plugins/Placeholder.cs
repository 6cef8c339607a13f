// Placeholder of the outside-library stand-ins until they land.
namespace Plugins { }
