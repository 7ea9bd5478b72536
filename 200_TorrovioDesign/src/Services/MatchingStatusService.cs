/*
 * Reports when a component is matched or unmatched and answers how many matches it has. Matched
 * and UnMatched publish the change through the global component change service as a synthetic
 * property change, then raise their own event. Both do nothing while the debugger is in playback
 * mode, unless an unmatch is forced. GetMatchCount asks the design-time component first and falls
 * back to the runtime's component dictionary.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Torrovio.Design.Services
{
    [Service(typeof(IMatchingStatusService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MatchingStatusService: IMatchingStatusService
    {
        private readonly ILogger mLogger;
        private readonly IGlobalComponentChangeService mGlobalComponentChangeService;
        private IRuntimeService mRuntimeService;
        private IComponentDictionaryService mComponentDictionaryService;
        private IAutomationDebuggerInfoService mAutomationDebuggerInfoService;
        public event ComponentEventHandler ComponentMatched;
        public event ComponentEventHandler ComponentUnmatched;

        public MatchingStatusService(ILogger logger, IGlobalComponentChangeService globalComponentChangeService, 
            IRuntimeService runtimeService, IComponentDictionaryService componentDictionaryService, IAutomationDebuggerInfoService automationDebuggerInfoService)
        {
            mLogger = logger;
            mGlobalComponentChangeService = globalComponentChangeService;
            mRuntimeService = runtimeService;
            mComponentDictionaryService = componentDictionaryService;
            mAutomationDebuggerInfoService = automationDebuggerInfoService;
        }

        public void Matched(IComponent component, int number = 1)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // In playback mode neither the change notification nor ComponentMatched is raised.
            if (mAutomationDebuggerInfoService.IsInPlaybackMode){
                return;
            }
            // A property descriptor named _Match_ is made on the fly, so listeners see an Int32
            // change from 0 to number, for example 0 to 3 for three matches.
            var pc = TypeDescriptor.CreateProperty(component.GetType(), "_Match_", typeof(Int32));
            mGlobalComponentChangeService.OnComponentChanged(component, pc, 0, number);
            ComponentMatched?.Invoke(this, new ComponentEventArgs(component));
        }

        public void UnMatched(IComponent component)
        {
            // Delegates without forcing, so this overload is suppressed during playback.
            UnMatched(component, false);
        }

        public void UnMatched(IComponent component, bool forceUnmatch)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // forceUnmatch lets a caller clear match state even during playback.
            if (mAutomationDebuggerInfoService.IsInPlaybackMode && !forceUnmatch){
                return;
            }
            var pc = TypeDescriptor.CreateProperty(component.GetType(), "_UnMatch_", typeof(object));
            // The old and new values are two distinct fresh objects, so they never compare equal
            // and the change reads as a real difference.
            mGlobalComponentChangeService.OnComponentChanged(component, pc, new object(), new object());
            ComponentUnmatched?.Invoke(this, new ComponentEventArgs(component));
        }

        public int GetMatchCount(string componentId)
        {
            if (string.IsNullOrEmpty(componentId))
            {
                throw new ArgumentNullException(nameof(componentId));
            }

            // The same identity keys both the design-time and the runtime component dictionaries.
            var adapterId = new ComponentIdentity(componentId);

            var designObject = mComponentDictionaryService.Get(adapterId, false) as IMatchStatusControl;
            // The design-time count is used only while its adapter reports running; otherwise the
            // runtime copy is consulted.
            if (designObject != null && designObject.IsAdapterRunning)
            {
                return designObject.NumberOfMatches;
            }

            // No runtime count exists when nothing runs or when the runtime is external, so 0 is
            // returned.
            if (!mRuntimeService.IsRunning || mRuntimeService.IsRunningExternal)
            {
                return 0;
            }

            // Each missing piece on the runtime path, whether the service, the entry or the
            // match-status interface, yields 0 rather than an error.
            var runtimeService = this.mRuntimeService.GetRuntimeService<IComponentDictionaryService>();
            if (runtimeService == null)
            {
                return 0;
            }

            if (!runtimeService.Contains(adapterId))
            {
                return 0;
            }

            var runtimeObject = runtimeService.Get(adapterId, true) as IMatchStatusControl;
            return runtimeObject == null ? 0 :
                runtimeObject.NumberOfMatches;
        }
    }
}
