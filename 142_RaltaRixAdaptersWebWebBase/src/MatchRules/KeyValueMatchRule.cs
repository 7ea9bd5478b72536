using RaltaRix.Adapters.MatchRules;

namespace RaltaRix.Adapters.Web.WebBase.MatchRules
{
    /// <summary>
    /// Matches a web target by the text of one of its named values (a property or an attribute: the key).
    /// The designers offer these generic key/value rules with a picker of the target's keys.
    /// </summary>
    public abstract class KeyValueMatchRule : TextMatchRule
    {
        /// <summary>
        /// Reads the value of the rule's key from the target.
        /// </summary>
        protected abstract string GetValue(ITarget target);

        public override bool IsMatch(ITarget target)
        {
            return IsMatch(target, GetValue(target));
        }

        /// <summary>
        /// Takes the text to match from the target's value of the key.
        /// </summary>
        public override void Initialize(IControl control, ITarget target)
        {
            Text.Text = GetValue(target);
        }
    }
}
