using Torrovio.Scripting.Design.Models;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Defines the service for storing and retrieving C# script settings.
    /// </summary>
    public interface IScriptSettingsProvider
    {
        /// <summary>
        /// Retrieves the Script settings.
        /// </summary>
        /// <returns>Returns the Script settings configurations.</returns>
        ScriptConfigurationComponent GetConfiguration();

        /// <summary>
        /// Saves Script settings.
        /// </summary>
        /// <param name="configuration">The Script settings configurations.</param>
        void SaveConfiguration(ScriptConfigurationComponent configuration);

    }
}
