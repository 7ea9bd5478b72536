/*
 * Formats an automation can take: Xml, the zero default, or Rasl.
 */
namespace Torrovio.Design.Services
{
    public enum AutomationFormat
    {
        Xml = 0,
        Rasl
    }
}
