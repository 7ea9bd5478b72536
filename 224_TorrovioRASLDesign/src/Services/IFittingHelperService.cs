namespace Torrovio.RASL.Design.Services;

using global::RaltaRix.Automation.Design;

/// <summary>
/// Handles fitting resolution and naming operations. Converts verbose reflected member names
/// into readable fitting names based on the shortest unambiguous match. Resolves fittings for
/// specific blocks and member combinations. Supports interface fittings, enum value fittings,
/// and BlueDot fittings.
/// </summary>
public interface IFittingHelperService {
	/// <summary>
	/// A null result means no fitting was found for that member on the block.
	/// </summary>
	IFittingBlock? GetFitting(IStandardConnectionBlock block, string memberName);
	/// <summary>
	/// Gives the readable name for a fitting already found, such as one returned by GetFitting.
	/// </summary>
	string GetFittingName(IFittingBlock fittingBlock);
}
