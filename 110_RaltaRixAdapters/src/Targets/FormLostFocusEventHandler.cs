/*
 * Handler signature for a form base target's FormLostFocus event.
 */
namespace RaltaRix.Adapters.Targets
{
    public delegate void FormLostFocusEventHandler( object sender, FormLostFocusEventArgs args );
}
