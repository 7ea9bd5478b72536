/*
 * Ways a fitting's value may be edited, with fixed numbers from 0 to 11; the values from 7 upward
 * carry their own notes.
 */
namespace RaltaRix.Automation
{
	public enum FittingEditStyle
	{
		/// <summary>
		/// Never is zero, so it is what an unset field of this type holds.
		/// </summary>
		Never = 0,
		Always = 1,
		WhenNotLinked = 2,
		ReadWrite = 3,
		Object = 4,
		EditableDropDown = 5,
		Boolean = 6,
		// The unit test results' message fitting: edited in a plain text box.
		DefaultTextBox = 7,
		/// <summary>Edited in place in a text box (a tokenized key's text).</summary>
		Contextual_TextBox = 8,
		/// <summary>Edited without a prompt of its own (a to-do block's description).</summary>
		Silent = 9,
		/// <summary>Edited with no initial value written for it (a host's optional settings and results).</summary>
		NoInitialization = 10,
		/// <summary>Must be given a value or link (a host's required input or output).</summary>
		Required = 11,
	}

}
