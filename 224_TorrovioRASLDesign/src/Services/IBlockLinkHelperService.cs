/*
 * Wires blocks together while a creation session builds the design. Execution links carry control
 * flow and are tied to a syntax node. Data links join named properties between two blocks, or
 * between a block and a port. Initialize binds the session the other calls work within.
 */
namespace Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using global::RaltaRix.Design;
using global::RaltaRix.Automation.Design;
using global::RaltaRix.Automation.Design.ConnectionBlocks;

public interface IBlockLinkHelperService {

	void Initialize(IAutomationCreationSession session);

	bool BlockMatches(IConnectionBlock block, ComponentIdentity compId, string memberName);

	void CreateExecutionLink(IConnectionBlock fromBlock, IConnectionBlock toBlock, Syntax associatedSyntax);

	void CreateDataLink(IConnectionBlock fromBlock, IConnectionBlock toBlock, string fromProperty, string toProperty);

	void CreateDataLink(IConnectionBlock fromBlock, IConnectionPort toPort, string fromProperty, string toProperty);

	/// <summary>
	/// Try pattern: when it returns true, combinedBlock holds the merged block.
	/// </summary>
	bool TryCombineProperty(IConnectionBlock toBlock, out IConnectionBlock combinedBlock);
}
