// Namespaces that the code imports (using directives in many parts) while no file uses a name
// of theirs: they are declared here so that those directives resolve.

namespace RaltaRix.Collections { }
namespace RaltaRix.Collections.Generic { }
namespace RaltaRix.Extensions { }
namespace RaltaRix.Utility { }
namespace RaltaRix.Utils.Extensions.Reflection { }
namespace RaltaRix.Extension.Design { }
