/*
 * Lists the match rule options with explicit integer values, so stored or compared numbers stay
 * the same.
 */
namespace RaltaRix.Adapters.Design
{
    public enum MatchRuleOption
    {
        /// <summary>
        /// Zero is the default, so an unset MatchRuleOption holds None.
        /// </summary>
        None = 0,
        CreateTorrovioId = 1,
        UseKeysOrQuery = 2,
        /// <summary>Match by the class of the control only, not by its Torrovio id.</summary>
        Class = 3,
        /// <summary>Match by the index path of the element in its document.</summary>
        IndexPath = 4,
        /// <summary>A custom match rule the designer makes for the control.</summary>
        Custom = 5
    }
}
