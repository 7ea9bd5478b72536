using RaltaRix.Adapters.Text.Automation;

namespace RaltaRix.Adapters.Text.Utilities
{
    /// <summary>
    /// Checks the designer makes on what a developer selects on the screen.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Whether a selection of length characters from the 0-based index may belong to the
        /// screen: it must lie on the screen the screen stands on, at or after the offset the
        /// screen (or partial screen) starts at.
        /// </summary>
        public static bool IsValidSelection(BaseScreen screen, int index, int length)
        {
            if (screen == null || screen.NativeScreen == null || screen.NativeScreen.Text == null)
                return false;
            if (index < screen.CurrentOffset || length < 0)
                return false;
            return index + length <= screen.NativeScreen.Text.Length;
        }
    }
}
