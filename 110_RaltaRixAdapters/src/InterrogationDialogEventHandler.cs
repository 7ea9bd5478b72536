/*
 * Handler signature for interrogation dialog requests; it takes only the arguments, with no
 * sender.
 */
namespace RaltaRix.Adapters
{
    public delegate void InterrogationDialogEventHandler(InterrogationDialogEventArgs args);
}
