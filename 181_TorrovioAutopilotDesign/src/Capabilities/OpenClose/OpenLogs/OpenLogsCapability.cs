/*
 * Asks which log to open and dispatches to the runtime-log or studio-log capability. mLogs
 * supplies both the choice list and the switch keys, so the selected index maps back to a label
 * and then to a capability. A negative choice or a cancellation ends without opening anything.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs
{
    [Service(typeof(IOpenLogsCapability), ServiceType.Capability)]
    public class OpenLogsCapability : BaseCapability, IOpenLogsCapability
    {
        private readonly string[] mLogs;
        private const string RUNTIME_LOG = "Runtime Log";
        private const string STUDIO_LOG = "Studio Log";

        public OpenLogsCapability(IDIProvider diProvider)
            : base(diProvider)
        {
            // Order sets the on-screen order, and selectedOption indexes this array directly.
            mLogs = new[] { RUNTIME_LOG, STUDIO_LOG };
        }

        public override void Execute()
        {
            int selectedOption = AutopilotController.GetUserChoice("Which log would you like to open?",
                mLogs);

            // Cancelled
            if (selectedOption < 0 || IsCanceled)
            {
                return;
            }

            string capability = mLogs[selectedOption];

            switch (capability)
            {
                case RUNTIME_LOG:
                    ExecuteCapability<IOpenRuntimeLogCapability>();
                    break;
                case STUDIO_LOG:
                    ExecuteCapability<IOpenStudioLogCapability>();
                    break;
            }
        }
    }
}
