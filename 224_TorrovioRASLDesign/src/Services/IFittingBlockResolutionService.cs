/*
 * Finds the fitting for a block from its member text; the result is nullable.
 */
namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design;

public interface IFittingBlockResolutionService {
	IFittingBlock? GetFitting(IConnectionBlock block, string actualText);
}
