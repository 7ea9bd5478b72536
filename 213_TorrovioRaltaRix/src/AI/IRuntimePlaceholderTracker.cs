/*
 * Contract for recording which runtime identifier replaces a placeholder identifier, and for
 * looking that replacement up again later.
 */
namespace Torrovio.RaltaRix.AI
{
    /// <summary>
    /// Tracks which runtime identifiers replace placeholder identifiers.
    /// </summary>
    public interface IRuntimePlaceholderTracker
    {
        void RegisterPlaceholderReplacement(string placeholderId, string replacementId);
        bool GetReplacement(string placeholderId, out string replacementId);
    }
}
