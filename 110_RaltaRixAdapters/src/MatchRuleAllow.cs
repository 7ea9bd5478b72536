/*
 * Policy for how a match rule combines with other rules; None, Exclusive and Include equal the
 * first three values, so they compare as identical.
 */
namespace RaltaRix.Adapters
{
	public enum MatchRuleAllow
	{
		Default					= 0,
		ExcludeOtherMatchRules  = 1,
		IncludeWithMatchRules   = 2,
		None					= Default,
		Exclusive				= ExcludeOtherMatchRules,
		Include					= IncludeWithMatchRules,
		Only					= 3,
		Allow					= 4,
		Deny					= 5,
		Required				= 6,
		Hide					= 7,
		SelfManaged				= 8
	}
}
