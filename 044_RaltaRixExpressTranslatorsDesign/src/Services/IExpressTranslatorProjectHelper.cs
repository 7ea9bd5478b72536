using System.Collections.Generic;

namespace RaltaRix.ExpressTranslators.Design.Services
{

    /// <summary>
    /// Provides services for accessing project info about Express translators.
    /// </summary>
    public interface IExpressTranslatorProjectHelper
    {

        /// <summary>
        /// Gets the express translator files.
        /// </summary>
        IEnumerable<string> GetExpressTranslatorFiles();

        /// <summary>
        /// Gets the extension files.
        /// </summary>
        IEnumerable<string> GetExtensionFiles();

        /// <summary>
        /// Gets the meta data file for a given code file.
        /// </summary>
        /// <param name="codeFile">The code file.</param>
        string GetMetaDataFile(string codeFile);
    }
}
