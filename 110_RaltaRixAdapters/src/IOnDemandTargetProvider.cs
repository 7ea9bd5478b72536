/*
 * Raises events when a recordable action occurs or a context is created, lists focusable controls
 * relative to a reference target, and can be paused or resumed.
 */
using System;
using System.Collections;

namespace RaltaRix.Adapters
{
    public interface IOnDemandTargetProvider
    {
        event EventHandler<RecordableActionOccurredEventArgs> RecordableActionOccurred;
        event EventHandler<ContextCreatedEventArgs> ContextCreated;
        ICollection GetFocusableControls(ITarget referenceTarget);
        void RecordableActionProcessingComplete(ITarget target);
        void ChangePauseState(bool isPaused);
    }
}
