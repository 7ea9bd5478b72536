/*
 * Adds a settable block count limit to an automation analyzer.
 */
namespace Torrovio.ProjectAnalysis.Analyzers
{
    public interface IBlockLimitAnalyzer: IAutomationAnalyzer
    {
        int BlockLimit
        {
            get;
            set;
        }
    }
}
