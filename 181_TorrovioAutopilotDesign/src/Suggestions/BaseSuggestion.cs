/*
 * Supplies the shared plumbing for Autopilot suggestions. Each subclass provides display text and
 * a PerformAction body. This base class sets the default priority, enabled state and requirement,
 * exposes Action as a delegate to PerformAction, and resolves its collaborators lazily from the DI
 * provider. When a subclass runs a capability through ExecuteCapability, the suggestion text is
 * recorded in the prompt history first, and only then is the capability handed to the capability
 * executor.
 */
using System;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <summary>
    /// The base suggestion for any type of suggestion that inherits from <see cref="IAutopilotSuggestion"/>.
    /// The purpose of this class is to implement the boilerplate code that any new inherited suggestions
    /// can then overwrite with their own specifically tailored suggestions.
    /// </summary>
    public abstract class BaseSuggestion : IAutopilotSuggestion
    {
        /// <summary>
        /// The default priority used for a suggestion.
        /// </summary>
        protected internal const int DEFAULT_PRIORITY = 100;

        private IDIProvider mDIProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseSuggestion"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider for the AI assistant.</param>
        protected BaseSuggestion(IDIProvider diProvider)
        {
            // Defaults are priority 100, enabled, and usable with any capability. A subclass that
            // overrides Priority, IsEnabled or Requires replaces the getter, so these stored
            // values are then ignored; RunSuggestion, for example, reports 105 instead.
            mDIProvider = diProvider;
            Priority = DEFAULT_PRIORITY;
            IsEnabled = true;
            Requires = AutopilotRequirement.AnyCapability;
        }

        /// <summary>
        /// Gets the suggestion text that is displayed in the Suggested Actions section of the Autopilot Chat window.
        /// </summary>
        public abstract string SuggestionText { get; }

        /// <summary>
        /// Gets the dependency injection provider.
        /// </summary>
        protected IDIProvider DIProvider => mDIProvider;

        /// <summary>
        /// Resolved on first use and cached on this instance, so the DI provider is normally
        /// queried once; if it returned null, the ??= would query it again on the next read.
        /// </summary>
        private ICapabilityExecutor mCapabilityExecutor;

        /// <summary>
        /// Gets the capability executor which is used to execute capabilities.
        /// </summary>
        protected ICapabilityExecutor CapabilityExecutor =>
            mCapabilityExecutor ??= DIProvider.GetInstance<ICapabilityExecutor>();

        private IAutopilotPromptHistoryService mAutopilotPromptHistoryService;

        /// <summary>
        /// Gets the prompt history service which records the prompts that were executed.
        /// </summary>
        protected IAutopilotPromptHistoryService AutopilotPromptHistoryService =>
            mAutopilotPromptHistoryService ??= DIProvider.GetInstance<IAutopilotPromptHistoryService>();

        /// <inheritdoc/>
        public virtual int Priority { get; }

        /// <inheritdoc/>
        public Action Action => PerformAction;

        /// <inheritdoc/>
        public virtual bool IsEnabled { get; }

        /// <inheritdoc/>
        public virtual AutopilotRequirement Requires { get; }

        /// <summary>
        /// Executes the specified capability and adds the prompt that triggered this suggestion
        /// to the PromptHistoryService.
        /// </summary>
        /// <param name="capability">The capability to execute.</param>
        protected void ExecuteCapability(ICapability capability)
        {
            // The text is recorded before execution, so the history holds the prompt even when
            // Execute throws.
            AutopilotPromptHistoryService.Add(SuggestionText);
            CapabilityExecutor.Execute(capability);
        }

        /// <summary>
        /// Associates an action that is triggered through a users interaction with an UI related
        /// control. Any sub-classes will overwrite this to add the code that gets executed.
        /// </summary>
        protected abstract void PerformAction();
    }
}
