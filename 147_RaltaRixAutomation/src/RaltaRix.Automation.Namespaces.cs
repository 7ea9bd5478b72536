// Namespaces of RaltaRix.Automation and RaltaRix.Runtime that the code imports (using directives in
// several parts) while no file uses a name of theirs: they are declared here so that those directives
// resolve. RaltaRix.Automation.Serialization and .Utils are left undeclared: code in RaltaRix.Automation
// names RaltaRix.Serialization and RaltaRix.Utils by those short forms.

namespace RaltaRix.Automation.Actions { }
namespace RaltaRix.Automation.Architecture { }
namespace RaltaRix.Automation.Attributes { }
namespace RaltaRix.Automation.Caching { }
namespace RaltaRix.Automation.Compilation { }
namespace RaltaRix.Automation.Constants { }
namespace RaltaRix.Automation.Extensibility { }
namespace RaltaRix.Automation.Model { }
namespace RaltaRix.Automation.Framework { }
namespace RaltaRix.Automation.Policy { }
namespace RaltaRix.Automation.Primitives { }
namespace RaltaRix.Automation.Private { }
namespace RaltaRix.Automation.Processes { }
namespace RaltaRix.Automation.Providers { }
namespace RaltaRix.Automation.Resources { }
namespace RaltaRix.Automation.Security { }
namespace RaltaRix.Automation.Utility { }
namespace RaltaRix.Automation.Variables { }
namespace RaltaRix.Runtime.ComTypes { }
namespace RaltaRix.Runtimes { }
