namespace RaltaRix.Adapters.Design
{
    public enum MatchRuleOption
    {
        None = 0,
        CreateTorrovioId = 1,
        UseKeysOrQuery = 2
    }
}
