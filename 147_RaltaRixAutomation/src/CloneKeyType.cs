namespace RaltaRix.Automation
{
	public enum CloneKeyType
	{
		Normal = 0,
		Smart = 1,
		Tokenized = 2,
	}
}
