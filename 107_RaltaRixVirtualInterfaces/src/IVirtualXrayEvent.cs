/*
 * Declares void delegates for Xray broker events and for detected framework names.
 */
namespace RaltaRix.Virtual.Interfaces
{
public delegate void XrayBrokerEventDelegate(string eventType, string eventDetails, string eventLevel);
public delegate void XrayFrameworkDetectedDelegate(string frameworkName);
}
