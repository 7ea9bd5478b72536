using System.ComponentModel;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Converts a long text property (a page's or element's HTML or text, a control's expected text) to and from
	/// its text as it is.
	/// </summary>
	public class LongPropertyConverter : StringConverter
	{
	}
}
