/*
 * Lists template item kinds; Unknown comes first, so it is zero.
 */
namespace Torrovio.Studio.Workspace.Templates
{
    public enum TemplateItemType
    {
        Unknown,
        Project,
        Globals,
        Automation,
        Adapter
    }
}
