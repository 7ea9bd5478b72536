/*
 * Reads configuration values by key, either without a section or from a named section, as raw
 * strings or converted to a type T. The key-only overloads carry code-analysis suppressions about
 * specifying the section.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Updater.Configuration
{
    internal interface IConfiguration
    {
        [SuppressMessage("Design", "GCop693:Specify the section against which the setting key is searched", Justification = "Code will be refactored in near future.")]
        [SuppressMessage("Design", "GCop503:Correct section", Justification = "Code will be refactored in near future.")]
        string GetValue(string key);

        string GetValue(string section, string key);

        [SuppressMessage("Design", "GCop693:Specify the section against which the setting key is searched", Justification = "Code will be refactored in near future.")]
        [SuppressMessage("Design", "GCop503:Correct section", Justification = "Code will be refactored in near future.")]
        T GetValue<T>(string key);

        /// <summary>
        /// The generic overloads return the value typed as T instead of as a string.
        /// </summary>
        T GetValue<T>(string section, string key);
    }
}
