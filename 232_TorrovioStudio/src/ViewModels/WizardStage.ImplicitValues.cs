namespace Torrovio.Studio.ViewModels
{
    /// <summary>Values that represent WizardStage.</summary>
    public enum WizardStage
    {
        /// <summary>An enum constant representing the project option.</summary>
        Project,

        /// <summary>An enum constant representing the application option.</summary>
        Application,

        /// <summary>An enum constant representing the LaunchRecorder option.</summary>
        LaunchRecorder,

        /// <summary>An enum constant representing the LaunchProject option.</summary>
        LaunchProject
    }
}
