using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// The result of the Project wizard
    /// </summary>
    public class ProjectWizardResult
    {
        /// <summary>
        /// The template file name
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// The template model 
        /// </summary>
        public TemplateModel Model { get; set; }
        /// <summary>
        /// Whether to launch the recorder
        /// </summary>
        public bool LaunchRecording { get; set; } = true;
    }
}
