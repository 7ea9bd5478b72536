using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Convert query syntax to native code
    /// </summary>
    public interface IQueryTranslationService
    {
        /// <summary>
        /// Produces code text from a query model, returned as a string.
        /// </summary>
        string GetConvertedCode(QueryModel queryModel);
    }
}
