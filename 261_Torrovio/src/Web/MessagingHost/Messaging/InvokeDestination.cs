/*
 * Lists invoke targets. No values are set, so they number 0 to 5 in order, and JavaScriptBroker
 * (0) is what an unassigned InvokeMethodMessage.Destination holds.
 */
namespace Torrovio.Web.MessagingHost.Messaging
{
    public enum InvokeDestination
    {
        JavaScriptBroker,           
        BridgeScript,               
        ContentScript,
        BackgroundScript,
        MessagingHost,
        DocumentTranslator
    }
}
