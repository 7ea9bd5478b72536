using System.Diagnostics;
using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides details of a Component task.
	/// </summary>
	[DebuggerDisplay ("{Line}:{Column} - {Text}")]
	public class TaskInformation
    {
		/// <summary>
		/// The text message.
		/// </summary>
		public string Text { get; set; }
		/// <summary>
		/// The line number in the target file.
		/// </summary>
		public int Line { get; set; }
		/// <summary>
		/// The column number in the target line.
		/// </summary>
		public int Column { get; set; }
		/// <summary>
		/// Flag indicating whether to show an error and warning icon next to the text message.
		/// </summary>
		public bool IsWarning { get; set; }

	}
}
