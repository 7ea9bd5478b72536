/*
 * Declares project analysis: whole-project runs with optional completion status, narrower runs for
 * one asset container or automation, a dialog, Stop and IsRunning, and start and completion
 * events.
 */
using System;

namespace Torrovio.Design.Services;

public interface IProjectAnalysisManager
{
    bool CanAnalyze(string id);
    void Analyze();
    void Analyze(bool showCompletionStatus);
    void AnalyzeAssetContainer(global::RaltaRix.Design.ComponentIdentity assetId);
    void AnalyzeAutomation(global::RaltaRix.Design.ComponentIdentity automationId);
    bool ShowAnalyzeDialog(string itemPath, bool selectProjectAnalysis = true);
    void Stop();
    bool IsRunning { get; }

    event EventHandler AnalysisStarted;
    event EventHandler<ProjectAnalysisEventArgs> AnalysisCompleted;
}
