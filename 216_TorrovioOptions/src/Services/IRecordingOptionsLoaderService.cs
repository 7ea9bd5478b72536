using Torrovio.Options.Models;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// Loads and saves the recording settings the options page edits.
    /// </summary>
    public interface IRecordingOptionsLoaderService
    {
        RecordingOptionsModel GetModel();

        /// <summary>
        /// Saves the settings; false if they could not be saved.
        /// </summary>
        bool Save(RecordingOptionsModel model);
    }
}
