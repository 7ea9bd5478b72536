// The syntax classes import these namespaces (using Torrovio.RASL.Exceptions; using CommonExtensions; ...), but
// use none of their types: the parse errors are SyntaxException (namespace Torrovio.RASL), the helpers the syntax
// classes call stand in Torrovio.RASL.Parser and Torrovio.RASL.Syntax. The namespaces are declared here so that
// those usings resolve.
namespace Torrovio.RASL.Exceptions { }
namespace Torrovio.RASL.Utils { }
namespace Torrovio.RASL.LayoutHosts { }
namespace Torrovio.RASL.CodeGen { }
namespace Torrovio.RASL.Processor { }
namespace CommonExtensions { }
