using System;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// Raises a virtual control's UserModified event when the user leaves the control with a text other
    /// than the one it had when it got the focus.
    /// </summary>
    public static class VirtualControlUserModifiedHelper
    {
        public static void WatchForModification( VirtualControl control )
        {
            if( control == null )
            {
                throw new ArgumentNullException( "control" );
            }

            string textAtFocus = null;
            control.GotFocus += delegate { textAtFocus = control.Text; };
            control.LostFocus += delegate
            {
                if( textAtFocus != null && control.Text != textAtFocus )
                {
                    control.RaiseUserModified( EventArgs.Empty );
                }
                textAtFocus = null;
            };
        }
    }
}
