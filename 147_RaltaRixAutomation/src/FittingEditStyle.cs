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
		Boolean = 6,
		// The unit test results' message fitting: edited in a plain text box.
		DefaultTextBox = 7,
	}

}
