/*
 * Drives the review of an UpdateAutomationResponse: StartReview begins it for a string automation
 * id, FinishReview records whether it was accepted, and ReviewFinished signals completion.
 */
using System;

using Torrovio.Autopilot.Design.ResponseModels;

namespace Torrovio.Autopilot.Design.Services;

public interface IAutomationSplitViewService
{
    event EventHandler<SplitViewCompletedEventArgs> ReviewFinished;

    bool IsReviewVisible { get; }
    void StartReview(string automationId, UpdateAutomationResponse response);
    void FinishReview(bool accepted);
}
