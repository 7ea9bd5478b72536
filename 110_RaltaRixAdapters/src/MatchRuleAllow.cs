namespace RaltaRix.Adapters
{
	public enum MatchRuleAllow
	{
		Default					= 0,
		ExcludeOtherMatchRules  = 1,
		IncludeWithMatchRules   = 2
	}
}
