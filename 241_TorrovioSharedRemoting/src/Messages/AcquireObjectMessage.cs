/*
 * Acquire request whose log text puts the class name before the base IDs.
 */
namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "AcquireObject" )]
    public class AcquireObjectMessage : ProxyMessage
    {
        public override string LogData => $"[{ this.GetType().Name }] " + base.LogData;
    }
}
