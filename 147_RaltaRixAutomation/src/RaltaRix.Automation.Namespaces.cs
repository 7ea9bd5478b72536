// Namespaces of RaltaRix.Automation that the code imports (using directives in several parts)
// while no file uses a name of theirs: they are declared here so that those directives resolve.

namespace RaltaRix.Automation.Attributes { }
namespace RaltaRix.Automation.Providers { }
