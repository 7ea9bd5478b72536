/*
 * Members default to 0, 1 and 2 in declaration order, so reordering them changes their numeric
 * values.
 */
namespace Torrovio.Robot.Diagnostics.Services.Utilities
{
    /// <summary>
    /// Utilities that are available for the Robot UI
    /// </summary>
    public enum UtilityEnum
    {
        DumpWizard,
        AssemblyAnalyzer,
        ImageAnalyzer
    }
}
