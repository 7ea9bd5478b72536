/*
 * Kinds of utility reported by IUtilityInfo.UtilityType; DumpWizard is 0 and Performance is 4.
 */
namespace Torrovio.Diagnostics.Common.Services.Utilities;

/// <summary>
/// Contains supported Torrovio utilities.
/// </summary>
public enum UtilityType
{
    DumpWizard,
    AssemblyAnalyzer,
    ImageAnalyzer,
    Monitor,
    Performance
}
