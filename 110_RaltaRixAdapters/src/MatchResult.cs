/*
 * Holds the outcome of testing one match rule against one target. It records the rule, the target
 * and whether they matched, and all three stay settable after construction.
 */
namespace RaltaRix.Adapters
{
    public class MatchResult : IMatchResult
    {
        private ITarget mTarget;
        private bool mIsMatch;
        private IMatchRule mRule;

        /// <summary>
        /// The argument order differs from the field order: rule, then target, then the match flag.
        /// </summary>
        public MatchResult(IMatchRule rule, ITarget target, bool isMatch)
        {
            mTarget = target;
            mRule = rule;
            mIsMatch = isMatch;
        }
        
        public bool IsMatch
        {
            get { return mIsMatch; }
            set { mIsMatch = value; }
        }

        public IMatchRule MatchRule
        {
            get { return mRule; }
            set { mRule = value; }
        }

        public ITarget Target
        {
            get { return mTarget; }
            set { mTarget = value; }
        }
    }
}
