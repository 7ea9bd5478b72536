/*
 * Event data for a finished test run: the automation id and result are required and fixed, while
 * handlers may set the close, replay and timing values afterwards.
 */
using System;
using RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Design.Services
{
    public class TestCompletionEventArgs: EventArgs 
    {
        public TestCompletionEventArgs(ComponentIdentity automationId, AutomationResult automationResult, bool showUI)
        {
            // ComponentIdentity.IsNullOrEmpty rejects both a null and an empty identity, and each
            // is reported as ArgumentNullException.
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (automationResult == null)
            {
                throw new ArgumentNullException(nameof(automationResult));
            }

            AutomationId = automationId;
            AutomationResult = automationResult;
            ShowUI = showUI;
        }

        public ComponentIdentity AutomationId { get; }

        public AutomationResult AutomationResult { get; }

        public bool ShowUI { get; }

        /// <summary>
        /// These properties can be set by handlers, so a value written by one handler is seen by
        /// later handlers sharing this instance.
        /// </summary>
        public bool CloseApplications { get; set; }

        public bool ReplayOnStop { get; set; }

        public DateTime ExecutionStartTime { get; set; }

        public DateTime ExecutionStopTime { get; set; }
    }
}
