// Namespace that the helper's windows import while no file uses a name of it: declared here so
// that the directive resolves.

namespace Torrovio.RobotRuntimeHelper.UI.Util { }
