namespace Torrovio.UIAutomation
{
    /// <summary>
    /// Similar to Windows Ancillary Broker.
    /// </summary>
    public class UIAutomationAncillaryBroker
    {
    }
}
