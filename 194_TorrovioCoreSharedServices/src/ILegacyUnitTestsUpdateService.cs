using System;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Updates the unit tests of an automation made by an earlier version; StateChanged tells when an update starts (true) and ends (false).
    /// </summary>
    public interface ILegacyUnitTestsUpdateService
    {
        event EventHandler<bool> StateChanged;

        bool UpdateLegacyUnitTest(string automationId);
    }
}
