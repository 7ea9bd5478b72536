using System;

namespace RaltaRix.Adapters.Windows.Models
{
	/// <summary>
	/// One criterion that identifies the window of a process to start or attach to: which window property it is
	/// ("Window Title", "Class Name") and the text that property must match.
	/// </summary>
	[Serializable]
	public class ProcessIdentifierMatchRule
	{
		public ProcessIdentifierMatchRule()
		{
		}

		public ProcessIdentifierMatchRule(string name, TextMatchData textMatchData)
		{
			Name = name;
			TextMatchData = textMatchData;
		}

		/// <summary>The window property the rule is about.</summary>
		public string Name { get; set; }

		/// <summary>The text the property must match.</summary>
		public TextMatchData TextMatchData { get; set; }

		public override string ToString()
		{
			return $"{Name}: {TextMatchData}";
		}
	}
}
