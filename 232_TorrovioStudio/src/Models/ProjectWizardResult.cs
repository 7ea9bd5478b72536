using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Represents the result of creating an project.
    /// </summary>
    public class ProjectWizardResult
    {
        /// <summary>
        /// Gets or sets the file name.
        /// </summary>
        /// <value>The file name.</value>
        public string FileName
        {
            // FileName and Model start null until set. LaunchRecording, by contrast, starts true.
            get;
            set;
        }

        /// <summary>
        /// Gets or set the Recorder
        /// </summary>
        /// <value>The launch application recorder value.</value>
        public bool LaunchRecording { get; set; } = true;

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public TemplateModel Model
        {
            get;
            set;
        }
    }
}
