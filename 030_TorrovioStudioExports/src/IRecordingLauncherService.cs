using System.Collections.Generic;

namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Starts a recording, into a new automation or into the given automation with the given applications.
    /// </summary>
    public interface IRecordingLauncherService
    {
        bool LaunchRecording();

        bool LaunchRecording(string automationId, IEnumerable<string> applicationIds);
    }
}
