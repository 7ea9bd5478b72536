/*
 * Lets a match rule supply its own description text and declare whether more than one instance of
 * it may be applied.
 */
namespace RaltaRix.Adapters.MatchRules
{
    /// <summary>
    /// This is useful for designer. It can specify a controls match rule description that appears in the designer tooltip
    /// or gridview.
    /// </summary>
    public interface IMatchRuleDescriptor
    {
        /// <summary>
        /// Returns the description as a string.
        /// </summary>
        string GetDescription();

        /// <summary>
        /// Override to return true so that multiple instances of this match rule can be applied.
        /// In this case each instance will appear as a seperate match rule item in the extended grid
        /// and have a delete button.
        /// </summary>
        bool AllowMutipleInstances();
    }
}
