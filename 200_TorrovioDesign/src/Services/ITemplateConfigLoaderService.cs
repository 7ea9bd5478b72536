/*
 * Declares access to the default and custom template configs; only the custom config has a save
 * call.
 */
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface ITemplateConfigLoaderService
{
    TemplateDefaultConfig GetDefaultConfig();
    TemplateCustomConfig GetCustomConfig();

    /// <summary>
    /// Writes the custom config to disk
    /// </summary>
    /// <returns>true if the custom config was successfully saved, otherwise false</returns>
    bool SaveCustomConfig();
}
