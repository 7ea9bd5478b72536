/*
 * Keeps breakpoint markers on the links of one automation designer in step with the breakpoint
 * service. It listens to add, remove, enable and disable events from construction onward. It acts
 * only after Initialize supplies a designer, and only for breakpoints whose automation matches
 * that designer. Each event sets the matching link's breakpoint style.
 */
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(ILinkBreakpointController), ServiceType.Controller, SupportedContainers.All)]
    public class LinkBreakpointController : ILinkBreakpointController, IDisposable
    {
        private readonly IBreakpointService mBreakpointService;
        /// <summary>
        /// Null before Initialize and after Dispose. Every handler ignores events while it is null.
        /// </summary>
        private IAutomationDesigner? mAutomationDesigner;
        /// <summary>
        /// Makes Dispose run only once; a second call returns immediately.
        /// </summary>
        private bool mDisposing = false;

        public LinkBreakpointController(
            IBreakpointService breakpointService)
        {
            mBreakpointService = breakpointService;
            mBreakpointService.BreakpointAdded += OnBreakpointAdded;
            mBreakpointService.BreakpointRemoved += OnBreakpointRemoved;
            mBreakpointService.BreakpointEnabled += OnBreakpointEnabled;
            mBreakpointService.BreakpointDisabled += OnBreakpointDisabled;
        }

        public void Initialize(IAutomationDesigner automationDesigner)
        {
            // A later call replaces the designer, which switches the automation whose links are
            // styled.
            mAutomationDesigner = automationDesigner ?? throw new ArgumentNullException(nameof(automationDesigner));
        }

        public void Dispose()
        {
            if (mDisposing)
            {
                return;
            }

            mDisposing = true;

            // Unsubscribing means the breakpoint service no longer keeps this controller
            // referenced through its handlers.
            mBreakpointService.BreakpointAdded -= OnBreakpointAdded;
            mBreakpointService.BreakpointRemoved -= OnBreakpointRemoved;
            mBreakpointService.BreakpointEnabled -= OnBreakpointEnabled;
            mBreakpointService.BreakpointDisabled -= OnBreakpointDisabled;

            mAutomationDesigner = null;
        }

        private void OnBreakpointAdded(object? sender, BreakpointEventArgs e)
        {
            if (mAutomationDesigner is null || e.Breakpoint.AutomationId != mAutomationDesigner.AutomationId)
            {
                return;
            }

            // A breakpoint on a link the designer cannot find is ignored.
            IAutomationLink? link = mAutomationDesigner.GetLink(e.Breakpoint.LinkPartId);
            link?.SetBreakpointStyle(BreakpointStyle.Active);
        }

        private void OnBreakpointRemoved(object? sender, BreakpointEventArgs e)
        {
            if (mAutomationDesigner is null || e.Breakpoint.AutomationId != mAutomationDesigner.AutomationId)
            {
                return;
            }

            IAutomationLink? link = mAutomationDesigner.GetLink(e.Breakpoint.LinkPartId);
            // Removal clears the style to None, whereas disabling keeps a marker with the Disabled
            // style.
            link?.SetBreakpointStyle(BreakpointStyle.None);
        }

        private void OnBreakpointEnabled(object? sender, BreakpointEventArgs e)
        {
            if (mAutomationDesigner is null || e.Breakpoint.AutomationId != mAutomationDesigner.AutomationId)
            {
                return;
            }

            IAutomationLink? link = mAutomationDesigner.GetLink(e.Breakpoint.LinkPartId);
            // Enabling restores the same Active style that an added breakpoint gets.
            link?.SetBreakpointStyle(BreakpointStyle.Active);
        }

        private void OnBreakpointDisabled(object? sender, BreakpointEventArgs e)
        {
            if (mAutomationDesigner is null || e.Breakpoint.AutomationId != mAutomationDesigner.AutomationId)
            {
                return;
            }

            IAutomationLink? link = mAutomationDesigner.GetLink(e.Breakpoint.LinkPartId);
            link?.SetBreakpointStyle(BreakpointStyle.Disabled);
        }
    }
}
