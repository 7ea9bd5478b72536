/*
 * Settings for one test run of an automation, held as plain properties.
 */
using RaltaRix.Design;

namespace Torrovio.Runtime.Core;

public class TestRunConfig
{
	public ComponentIdentity AutomationId { get; set; }

	public bool StartApplications { get; set; }

	public bool StopAfterExecute { get; set; }

	public bool IsEventTest { get; set; }
}
