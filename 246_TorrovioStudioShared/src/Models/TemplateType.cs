namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// What a template makes; the template services are asked for templates of one type.
    /// </summary>
    public enum TemplateType
    {
        Default,
        Any,
        Workspace,
        Project,
        Application,
        File,
        CustomFile,
        CustomItem,
        TestBatch,
        Other
    }
}
