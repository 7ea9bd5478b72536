/*
 * Workflow contract exposing what was parsed from an automate request: the target adapter, the
 * goal text, whether to use open adapters or start them, and success.
 */
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public interface IParseAutomateArgumentWorkflow : IWorkflow
    {
        ComponentIdentity AdapterId { get; }
        string Goal { get; }
        bool UseOpenAdapters { get; }
        bool StartAdapters { get; }
        bool Success { get; }
    }
}
