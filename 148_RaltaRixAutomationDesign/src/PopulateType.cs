namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// How an intellisense list is filled: Type1 from the list's current context, Type2 from the selected object.
	/// </summary>
	public enum PopulateType
	{
		Type1,
		Type2
	}
}
