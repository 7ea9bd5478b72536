namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Wizard Type for a template (e.g. Adapter, etc..)
    /// </summary>
    public enum TemplateWizardType
    {
        /// <summary>
        /// None is zero; the values after it are implicit.
        /// </summary>
        None = 0,
        WindowsAdapter,
        WebAdapter,
        TextAdapter,

        // the wizard of an application recorded from the browser (the new project wizard's name for it)
        FromBrowser = WebAdapter
    }

}
