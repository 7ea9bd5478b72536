/*
 * Applies a parsed use key back onto a connection block, with the processor helper passed on each
 * call.
 */
namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Design;
using Torrovio.RASL.Design.SyntaxProcessors;
using Torrovio.RASL.Syntax;

public interface IUseKeyRestorationService {

	void ApplyUseKeyToBlock(IConnectionBlock block, UseKeySyntax useKeySyntax, ISyntaxProcessorHelper syntaxProcessorHelper);
}
