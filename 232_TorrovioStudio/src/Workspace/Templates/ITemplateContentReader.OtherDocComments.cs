/*
 * Declares one operation reading content for a given template model.
 */
namespace Torrovio.Studio.Workspace.Templates
{
    public interface ITemplateContentReader
    {
        void ReadContent(TemplateModel template);
    }
}
