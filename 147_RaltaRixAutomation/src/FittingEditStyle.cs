namespace RaltaRix.Automation
{
	public enum FittingEditStyle
	{
		Never = 0,
		Always = 1,
		WhenNotLinked = 2,
		ReadWrite = 3,
		Object = 4,
		EditableDropDown = 5,
	}

}
