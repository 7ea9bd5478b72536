using System;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// How an autopilot test run ended, and when its execution stopped.
/// </summary>
public class TestExecutionResult
{
    public TestDialogResultStatus Status { get; set; }

    public DateTime? ExecutionStopTime { get; set; }
}
