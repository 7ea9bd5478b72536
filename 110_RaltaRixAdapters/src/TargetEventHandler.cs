/*
 * Handler signature carrying TargetEventArgs, used by the target container's created and destroyed
 * events.
 */
namespace RaltaRix.Adapters
{
    public delegate void TargetEventHandler(object sender, TargetEventArgs args);
}
