/*
 * Chooses one MethodInfo from candidate overloads by matching them against a parameter list
 * syntax; null means no overload was chosen. One form works from a component and method name, the
 * other from a block that is already connected.
 */
namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;
using Torrovio.RASL.Design.SyntaxProcessors;

using global::RaltaRix.Automation.Design;

using System.ComponentModel;
using System.Reflection;

public interface IMethodOverloadFinder {

	MethodInfo? FindBestOverload(IEnumerable<MethodInfo> candidateMethods, ParameterListSyntax paramListSyntax, IComponent comp, string methodName, IAutomationCreationSession session, ISyntaxProcessorHelper syntaxProcessorHelper);

	MethodInfo? FindBestOverloadForConnectedBlock(IEnumerable<MethodInfo> candidateMethods, ParameterListSyntax paramListSyntax, IStandardConnectionBlock methodBlock, IAutomationCreationSession session, ISyntaxProcessorHelper syntaxProcessorHelper);
}
