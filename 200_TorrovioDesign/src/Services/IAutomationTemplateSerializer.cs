/*
 * Declares saving an automation file as a named, commented template at a location, reporting the
 * outcome as a bool plus an out error message.
 */
namespace Torrovio.Design.Services;

public interface IAutomationTemplateSerializer
{
    bool SaveAsTemplate(string automationPath, string templateLocation, string templateName, string templateComment, out string error);
}
