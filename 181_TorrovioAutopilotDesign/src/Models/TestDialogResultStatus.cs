/*
 * Lists how a test dialog run ended, with a Description attribute that gives the display text for
 * each value.
 */
using System.ComponentModel;

using Torrovio.Autopilot.Design.Capabilities;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// The explicit values make Failed, which is 0, the default of the enum, so an unassigned status
/// reads as Failed.
/// </summary>
public enum TestDialogResultStatus
{
    /// <summary>
    /// Test encountered an error.
    /// </summary>
    [Description("Test encountered an error.")]
    Failed = 0,
    /// <summary>
    /// Test completed.
    /// </summary>
    [Description("Test completed.")]
    Success = 1,
    /// <summary>
    /// Test canceled.
    /// </summary>
    [Description("Test canceled.")]
    Cancelled = 2,
    /// <summary>
    /// Test stopped.
    /// </summary>
    [Description("Test stopped.")]
    Stopped = 3
}
