using Torrovio.Options.Models;

namespace Torrovio.Options.Services
{
    /// <summary>
    /// Loads and saves the naming rules the options page edits.
    /// </summary>
    public interface INamingRulesOptionsLoaderService
    {
        NamingRulesOptionsModel GetModel();

        /// <summary>
        /// Saves the rules; false if they could not be saved.
        /// </summary>
        bool Save(NamingRulesOptionsModel model);
    }
}
