namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Analyzes the project, and shows the analysis dialog for an item.
    /// </summary>
    public interface IProjectAnalysisService
    {
        void Analyze();

        bool ShowAnalyzeDialog(string itemPath, bool selectProjectAnalysis = true);
    }
}
