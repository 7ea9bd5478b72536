namespace Torrovio.Autopilot.Design.Capabilities.Models;

/// <summary>
/// Extends a basic request for steps to support different interaction flows.
/// </summary>
public enum DetectStepsRequestType
{
    /// <summary>
    /// When running the flow for the first time.
    /// </summary>
    InitialRequest,

    /// <summary>
    /// A previous flow resulted in a user asking to try again.
    /// </summary>
    SubsequentRequest,

    /// <summary>
    /// A previous flow resulted in a user modifying the suggested steps.
    /// </summary>
    ModifiedSteps,

    /// <summary>
    /// A previous test run with auto-generated steps resulted in an error.
    /// </summary>
    WhatsWrong,
}
