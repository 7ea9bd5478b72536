/*
 * Immutable message carrying one open or closed flag, fixed when it is constructed.
 */
namespace Torrovio.Studio.Shared.Messages
{
    public class AutopilotWindowStateMessage
    {
        public AutopilotWindowStateMessage(bool isOpen)
        {
            IsOpen = isOpen;
        }

        #region Properties

        public bool IsOpen { get; }
        #endregion
    }
}
