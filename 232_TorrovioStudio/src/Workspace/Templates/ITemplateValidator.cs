/*
 * Declares validating a template for a path, returning error text through out.
 */
namespace Torrovio.Studio.Workspace.Templates
{
    public interface ITemplateValidator
    {
        bool IsValid(TemplateModel template, string path, out string error);
    }
}
