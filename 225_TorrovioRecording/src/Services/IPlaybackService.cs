/*
 * Contract for replaying recorded steps and for gathering and showing their parameters around a
 * test run.
 */
using System.Collections.Generic;
using Torrovio.RaltaRix.Models;
using Torrovio.Recording.Models;
using Torrovio.Shared;
using RaltaRix.Design;
namespace Torrovio.Recording.Services
{
    public interface IPlaybackService
    {
        void PlayStep(Step step);

        bool CollectInputParameters(IEnumerable<Step> steps, ComponentIdentity automationId, IDIContainer recordingContainer);

        /// <summary>
        /// Returns a bool and reports the TestResult through an out parameter; manual steps are
        /// replayed by a separate method.
        /// </summary>
        bool ShowOutputParameters(IEnumerable<Step> steps, ComponentIdentity automationId, IDIContainer recordingContainer, out TestResult testResult);

        void PlayManualStep(ManualStep manualStep);
    }
}
