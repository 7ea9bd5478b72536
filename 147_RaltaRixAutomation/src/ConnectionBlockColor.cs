namespace RaltaRix.Automation
{
	public enum ConnectionBlockColor
	{
		Default,
		Property,
		Method,
		Event,
		EntryExitPoint,
		Yellow,
	}

}
