/*
 * Holds the text-box members that ITextBoxTarget builds on: length limit, read-only flag, current
 * text length, and operations to append or clear text.
 */
namespace RaltaRix.Adapters.Targets
{
	using System.Windows.Automation;

	/// <summary>
	/// Interface that provides programmatic access to a TextBoxBase framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Text Box")]
	public interface ITextBoxBaseTarget
		: IControlTarget
	{
		int MaxLength { get; set; }
		bool ReadOnly { get; set; }
		int TextLength { get; }
		void AppendText(string text);
		void Clear();
	}
}
