namespace Torrovio.Studio.ViewModels
{
    /// <summary>An enum constant representing newProject type.</summary>
    public enum NewProjectType
    {
        /// <summary>An enum constant representing the 'New Project' option.</summary>
        NewProject,

        /// <summary>An enum constant representing the 'Wizard' option.</summary>
        Wizard,

        /// <summary>An enum constant representing the 'Application' option.</summary>
        Application
    }
}
