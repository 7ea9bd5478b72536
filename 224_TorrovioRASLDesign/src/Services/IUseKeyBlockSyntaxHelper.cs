/*
 * Writes use-key and key-exception syntax for blocks into a body. Initialize first supplies the
 * session, the block syntax helper and the identifier service.
 */
namespace Torrovio.RASL.Design.Services;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

using Torrovio.RASL.Syntax;

public interface IUseKeyBlockSyntaxHelper {

	void Initialize(ISyntaxCreationSession session, IBlockSyntaxHelper blockSyntaxHelper, IBlockIdentifierResolutionService blockIdentifierResolutionService);

	/// <summary>
	/// targetIdentifierName may be null; the created UseKeySyntax is returned to the caller.
	/// </summary>
	UseKeySyntax CreateUseKeySyntax(IConnectionBlock block, BodySyntax bodySyntax, string? targetIdentifierName);

	void CreateKeyExceptionSyntax(IConnectionBlock block, BodySyntax bodySyntax);
}
