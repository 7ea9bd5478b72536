/*
 * Steps of the project wizard, numbered explicitly from 0 to 3.
 */
namespace Torrovio.Studio.ViewModels
{
    /// <summary>
    /// Wizard stage
    /// </summary>
    public enum WizardStage
    {
        Project = 0,
        Application = 1,
        LaunchRecorder = 2,
        LaunchProject = 3
    }
}
