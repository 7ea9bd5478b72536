/*
 * Allows at most one split-view review at a time. StartReview records the automation id, locks
 * designer tab switching and sends the update message; FinishReview clears the id, unlocks tabs
 * and raises ReviewFinished. Calls must alternate: a second start before a finish throws, and a
 * finish without an active review does nothing, so each BeginLock is matched by one EndLock.
 */
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Coordinates the split-view automation diff review flow: sends <c>AutomationRaslUpdateMessage</c>
/// to start the review and locks the tab switcher while the review is active.
/// </summary>
[Service(typeof(IAutomationSplitViewService), ServiceType.Singleton)]
public class AutomationSplitViewService : IAutomationSplitViewService
{
    private readonly IEventAggregator mEventAggregator;
    private readonly IDIProvider mDIProvider;

    // Tracks the currently active review. Null when no review is in progress.
    private string? mActiveAutomationId;

    // Guards access to the active review state.
    private readonly object mLock = new();

    public AutomationSplitViewService(IEventAggregator eventAggregator, IDIProvider diProvider)
    {
        mEventAggregator = eventAggregator;
        mDIProvider = diProvider;
    }

    public event EventHandler<SplitViewCompletedEventArgs>? ReviewFinished;

    /// <summary>
    /// Reads the active id under the same lock that StartReview and FinishReview use to change it.
    /// </summary>
    public bool IsReviewVisible
    {
        get
        {
            lock (mLock)
            {
                return mActiveAutomationId != null;
            }
        }
    }

    /// <inheritdoc />
    public void StartReview(string automationId, UpdateAutomationResponse response)
    {
        if (string.IsNullOrWhiteSpace(automationId))
            throw new ArgumentNullException(nameof(automationId));
        if (response == null)
            throw new ArgumentNullException(nameof(response));

        // The check and the assignment happen under one lock, so two concurrent starts cannot both
        // pass.
        lock (mLock)
        {
            if (mActiveAutomationId is not null)
                throw new InvalidOperationException("A review is already active.");
            mActiveAutomationId = automationId;
        }

        // Lock tab switching before sending the message.
        var tabService = mDIProvider.GetInstance<IDesignerTabSelectionService>();
        // The tab service is resolved anew on each call. Only the id is guarded by the lock;
        // locking tabs and sending the message happen outside it.
        tabService.BeginLock();

        var message = new AutomationRaslUpdateMessage(automationId, response);
        mEventAggregator.SendMessage(message);
    }

    /// <inheritdoc />
    public void FinishReview(bool accepted)
    {
        string? automationId;
        // Takes and clears the id in one locked step, so concurrent finishes raise the event at
        // most once.
        lock (mLock)
        {
            automationId = mActiveAutomationId;
            mActiveAutomationId = null;
        }

        if (automationId is null)
            return;

        // Unlock tabs before raising the finish event.
        var tabService = mDIProvider.GetInstance<IDesignerTabSelectionService>();
        tabService.EndLock();

        // Subscribers get the id of the review that just ended. By then IsReviewVisible is already
        // false and a new review may start.
        ReviewFinished?.Invoke(this, new SplitViewCompletedEventArgs(automationId, accepted));
    }
}
