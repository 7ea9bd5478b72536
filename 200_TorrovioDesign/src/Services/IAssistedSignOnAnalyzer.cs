/*
 * Single-method contract keyed by application ID, answering only yes or no, with no detail about
 * the sign-on automation itself.
 */
namespace Torrovio.Design.Services
{
    public interface IAssistedSignOnAnalyzer
    {
        /// <summary>Checks whether the specified application has an assisted sign-on automation.</summary>
        /// <param name="id">The ID of the application to check.</param>
        /// <returns>True if the application has an assisted sign-on automation, otherwise false.</returns>
        bool IsAsoEnabled(string id);
    }
}
