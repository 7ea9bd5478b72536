namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Returns a processor chosen by wizard type.
    /// </summary>
    public interface ITemplateProcessorFactory
    {
        /// <summary>
        /// Create template processor for quiven end user control type
        /// </summary>
        /// <param name="wizardType"></param>
        /// <returns></returns>
        ITemplateProcessor CreateTemplateProcessor(TemplateWizardType wizardType);
    }
}
