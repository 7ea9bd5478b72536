/*
 * Exposes project analysis to the rest of the application by forwarding to the analysis manager.
 * It also hooks the workspace index's Closing event so that a running analysis is stopped before
 * the workspace closes.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.ProjectAnalysis.Services;

[Service(typeof(IProjectAnalysisService))]
public class ProjectAnalysisService : IProjectAnalysisService
{
    private readonly IProjectAnalysisManager mProjectAnalysisManager;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    public ProjectAnalysisService(IProjectAnalysisManager projectAnalysisManager, IWorkspaceIndexService workspaceIndexService)
    {
        mProjectAnalysisManager = projectAnalysisManager;
        mWorkspaceIndexService = workspaceIndexService;
        // Subscribed once at construction and never removed here, so this service stays referenced
        // by the index for the index's lifetime.
        workspaceIndexService.Closing += WorkspaceIndexService_Closing;
    }

    public void Analyze()
    {
        mProjectAnalysisManager.Analyze();
    }

    public bool ShowAnalyzeDialog(string itemPath, bool selectProjectAnalysis = true)
    {
        return mProjectAnalysisManager.ShowAnalyzeDialog(itemPath, selectProjectAnalysis);
    }

    private void WorkspaceIndexService_Closing(object sender, EventArgs e)
    {
        // Blocks the closing handler until any active run reaches a stop check and finishes its
        // cleanup.
        mProjectAnalysisManager.Stop();
    }
}
