/*
 * Base for capabilities. It adds a canceled flag, lazily resolved helper, fuzzy-match and logger
 * services, and returns itself as ExecutionCapability so that workflows it starts report
 * cancellation through it. Cancel sets the flag before forwarding to any running nested item.
 * FilterFuzzyMatches narrows a confidence-sorted match list to exact-name matches only when the
 * top match is confident and exact and the user is not asked to confirm choices. Helpers return
 * the active designer's component id, optionally only when it is of a given kind. A derived
 * project-item base adds three more lazily resolved services.
 */
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Base capability for <c>ICapability</c> implementations.
    /// </summary>
    public abstract class BaseCapability : BaseAutopilotAction, ICapability, IFuzzyMatchCapability
    {
        /// <summary>
        /// Lazily resolved from the DI provider on first property access and then cached.
        /// </summary>
        private IAutopilotHelper mAutopilotHelper;
        private IFuzzyMatchService mFuzzyMatchService;
        private ILogger mLogger;
        /// <summary>
        /// Set only by Cancel and never reset, so an instance stays canceled once canceled.
        /// </summary>
        private bool mIsCanceled;

        #region Constructors

        protected BaseCapability(IDIProvider diProvider)
            : base(diProvider)
        {
        }
        #endregion

        #region Properties

        protected IAutopilotHelper AutopilotHelper => mAutopilotHelper ?? (mAutopilotHelper = DIProvider.GetInstance<IAutopilotHelper>());

        protected IFuzzyMatchService FuzzyMatchService => mFuzzyMatchService ?? (mFuzzyMatchService = DIProvider.GetInstance<IFuzzyMatchService>());

        protected ILogger Logger => mLogger ?? (mLogger = DIProvider.GetInstance<ILogger>());

        public override bool IsCanceled => mIsCanceled;

        public string InitialPrompt { get; set; }

        #endregion

        #region Methods

        public abstract void Execute();

        public override void Cancel()
        {
            // The flag is set before forwarding so that a nested workflow, whose IsCanceled reads
            // this capability, already reports cancellation when its own Cancel runs.
            mIsCanceled = true;
            base.Cancel();

            Logger.LogDebug(StudioLoggerConsts.AI, $"{GetType().Name} operation canceled.");
        }

        #endregion

        #region ICapability 

        public virtual bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Returns the input unchanged in every case but one. When the first match is at least
        /// Medium confidence, verbosity is below High, and the first match is exact, only exact
        /// matches are kept. For example, a list of exact, exact, non-exact yields the first two.
        /// </summary>
        public virtual IEnumerable<FuzzyMatchInfo> FilterFuzzyMatches(IEnumerable<FuzzyMatchInfo> fuzzyMatches)
        {
            if (fuzzyMatches is null)
            {
                throw new ArgumentNullException(nameof(fuzzyMatches));
            }

            // Confidence sorted fuzz matches
            var firstMatch = fuzzyMatches.FirstOrDefault();
            if (firstMatch is null)
            {
                // An empty sequence is returned as it is.
                return fuzzyMatches;
            }

            // Confidence is at least medium
            if (firstMatch.Confidence < FuzzyMatchConfidence.Medium)
            {
                return fuzzyMatches;
            }

            // User is prompted for multiple matches or match is not an exact name match
            if (VerbosityAtLeast(ConfirmationVerbosity.High) || !FuzzyMatchService.IsExactMatch(firstMatch.MatchRatio))
            {
                return fuzzyMatches;
            }

            // Return safe exact matches
            return fuzzyMatches.Where(match => FuzzyMatchService.IsExactMatch(match.MatchRatio));
        }
        #endregion

        /// <summary>
        /// Workflows created by this capability are bound to it, so their IsCanceled follows this
        /// capability's flag.
        /// </summary>
        protected override ICapability ExecutionCapability => this;

        protected ComponentIdentity GetActiveDesignComponentId()
        {
            var designerIndexService = DIProvider.GetInstance<IDesignerIndexService>();
            var activeDesigner = designerIndexService.GetActiveDesigner();
            // Returns null when there is no active designer or when the active designer is not a
            // design-component designer.
            if (activeDesigner?.Type == DesignerType.DesignComponent)
            {
                return new ComponentIdentity(activeDesigner.Id);
            }
            else
            {
                return null;
            }
        }

        protected ComponentIdentity GetActiveDesignComponentId(DesignComponentKind designComponentKind)
        {
            var activeDesign = GetActiveDesignComponentId();
            // With no active design component, the result is null; otherwise the id is returned
            // only if the component is of the requested kind.
            if (ComponentIdentity.IsNullOrEmpty(activeDesign))
            {
                return null;
            }

            var componentInfo = DIProvider.GetInstance<IComponentInfoService>();

            return componentInfo.IsDesignComponentKind(activeDesign, designComponentKind) ? activeDesign : null;
        }
    }

    /// <summary>
    /// Base capability for <c>IProjectItemCapability</c> implementations.
    /// </summary>
    public abstract class BaseProjectItemCapability : BaseCapability
    {
        /// <summary>
        /// Resolved lazily on first property access, like the base class services.
        /// </summary>
        private IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
        private IComponentInfoService mComponentInfoService;
        private IDesignerIndexService mDesignerIndexServiceService;

        #region Constructors

        protected BaseProjectItemCapability(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        #endregion

        #region Properties

        protected IStudioScopedAutomationHelper StudioScopedAutomationHelper => mStudioScopedAutomationHelper ?? (mStudioScopedAutomationHelper = DIProvider.GetInstance<IStudioScopedAutomationHelper>());

        protected IComponentInfoService ComponentInfoService => mComponentInfoService ?? (mComponentInfoService = DIProvider.GetInstance<IComponentInfoService>());

        protected IDesignerIndexService DesignerIndexService => mDesignerIndexServiceService ?? (mDesignerIndexServiceService = DIProvider.GetInstance<IDesignerIndexService>());

        #endregion

    }
}
