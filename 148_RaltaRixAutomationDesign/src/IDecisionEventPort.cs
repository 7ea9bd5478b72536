/*
 * A port that also carries a decision value and its parent member name.
 */
namespace RaltaRix.Automation.Design
{
    public interface IDecisionEventPort : IConnectionPort
    {
        string DecisionValue { get; }
        string ParentMemberName { get; }
    }
}
