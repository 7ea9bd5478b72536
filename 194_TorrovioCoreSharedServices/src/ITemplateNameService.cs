namespace Torrovio.Core.Shared
{
    /// <summary>
    /// The name a template (by its id) gives the file it makes.
    /// </summary>
    public interface ITemplateNameService
    {
        string GetTemplateTargetName(string templateId);
    }
}
