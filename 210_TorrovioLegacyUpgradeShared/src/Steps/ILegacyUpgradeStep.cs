/*
 * Declares the unit of work for every upgrade step. A caller passes UpgradeOptions to Initialize,
 * asks ShouldRun whether the step applies, and calls Run to get a StepResult.
 */
using Torrovio.LegacyUpgrade.Shared.Models;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Represents a step in the legacy upgrade process, defining the contract for creating, running, testing predicates on
    /// and gathering descriptions about, individual units of work towards project SDV legacy migration.
    /// </summary>
    /// <remarks>
    /// Implement this interface to provide custom steps for the legacy upgrade command-line process. Each step encapsulates a
    /// specific action that can be executed as part of the overall upgrade. The interface is designed to support both manual
    /// and programmatic invocation of upgrade operations in a command-line environment.</remarks>
    public interface ILegacyUpgradeStep
    {
        string Name { get; }
        string RunDescription { get; }
        string SolutionFile { get; }
        string ProjectDirectory { get; }
        string OptionsFlag { get; }
        /// <summary>
        /// Options is read-only here, so Initialize is the only member of this contract that
        /// accepts UpgradeOptions.
        /// </summary>
        UpgradeOptions Options { get; }

        void Initialize(UpgradeOptions options);
        bool ShouldRun();
        StepResult Run();
    }
}
