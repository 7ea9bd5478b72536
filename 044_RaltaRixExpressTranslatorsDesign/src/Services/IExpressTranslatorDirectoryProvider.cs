using System.Collections.Generic;

namespace RaltaRix.ExpressTranslators.Design.Services
{

    /// <summary>
    /// Provides services for getting Express translator directories.
    /// </summary>
    public interface IExpressTranslatorDirectoryProvider
    {
        /// <summary>
        /// Gets the express translator directories.
        /// </summary>
        IEnumerable<string> GetExpressTranslatorDirectories();
    }
}
