// Namespaces that the code imports (using directives) while no file uses a name of theirs: they are declared
// here so that those directives resolve.

namespace Torrovio.Remoting.Client { }
namespace Torrovio.Remoting.Interfaces { }
namespace Torrovio.Remoting.Invocations { }
namespace Torrovio.Remoting.IO { }
