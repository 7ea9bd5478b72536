/*
 * Finds a DecisionEventPort by parent member name and decision value.
 */
namespace RaltaRix.Automation.Design
{
    public interface IDecisionPortBlock
    {
        DecisionEventPort GetDecisionPort(string parentMemberName, string decisionValue);
    }
}
