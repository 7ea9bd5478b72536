using System.Windows.Input;

namespace Torrovio.Core.UI.Controls
{
    /// <summary>
    /// A user control that takes the keyboard focus itself when it is clicked and none of its children holds it,
    /// so that its commands and key bindings apply.
    /// </summary>
    public class TorrovioFocusableUserControl : TorrovioUserControl
    {
        public TorrovioFocusableUserControl()
        {
            Focusable = true;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (!IsKeyboardFocusWithin)
            {
                Focus();
            }
        }
    }
}
