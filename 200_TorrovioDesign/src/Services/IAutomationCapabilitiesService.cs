/*
 * Declares queries for which automation format is in use. The format comes back either as one
 * AutomationFormat value or as yes/no checks for XML and Rasl, and each check has an overload that
 * takes a path.
 */
namespace Torrovio.Design.Services
{
    public interface IAutomationCapabilitiesService
    {
        AutomationFormat GetAutomationFormat();
        bool IsXmlAutomationFormat();
        bool IsXmlAutomationFormat(string path);
        bool IsRaslAutomationFormat();
        bool IsRaslAutomationFormat(string path);
    }
}
