/*
 * Gives a syntax processor, in a single call, the session and the shared helper services it works
 * with.
 */
namespace Torrovio.RASL.Design.SyntaxProcessors;

using Torrovio.RASL.Design;
using Torrovio.RASL.Design.Services;

public interface ISyntaxProcessorInitialize {

	void Initialize(
		IAutomationCreationSession session,
		ISyntaxProcessorHelper syntaxProcessorHelper,
		IFittingHelperService fittingHelperService,
		IBlockLinkHelperService blockLinkHelperService,
		IBlueDotService blueDotService,
		ISyntaxIdentifierResolutionService syntaxIdentifierResolutionService
	);
}
