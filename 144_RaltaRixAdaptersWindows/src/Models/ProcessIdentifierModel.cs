using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RaltaRix.Adapters.Windows.Models
{
	/// <summary>
	/// How an adapter finds the process it works with: the program to start and the rules its window must match.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ProcessIdentifierModelConverter))]
	public class ProcessIdentifierModel
	{
		public const string WindowTitleRuleName = "Window Title";
		public const string ClassNameRuleName = "Class Name";

		/// <summary>Whether the adapter starts and identifies the process this way.</summary>
		public bool Enabled { get; set; }

		/// <summary>The program to start.</summary>
		public string ExePath { get; set; }

		/// <summary>Its command line arguments.</summary>
		public string Arguments { get; set; }

		/// <summary>The rules the window of the process must match.</summary>
		public IList<ProcessIdentifierMatchRule> MatchRules { get; set; } = new List<ProcessIdentifierMatchRule>();

		/// <summary>
		/// True if the other model starts the same program the same way and identifies its window by the same rules.
		/// </summary>
		public bool IsEqual(ProcessIdentifierModel other)
		{
			if (other == null)
				return false;

			if (Enabled != other.Enabled || !string.Equals(ExePath, other.ExePath) || !string.Equals(Arguments, other.Arguments))
				return false;

			IList<ProcessIdentifierMatchRule> mine = MatchRules ?? new List<ProcessIdentifierMatchRule>();
			IList<ProcessIdentifierMatchRule> theirs = other.MatchRules ?? new List<ProcessIdentifierMatchRule>();
			return mine.Count == theirs.Count
				&& mine.Zip(theirs, (a, b) => string.Equals(a.Name, b.Name) && Equals(a.TextMatchData, b.TextMatchData)).All(same => same);
		}

		/// <summary>
		/// Identifies the window by the title and class it was seen with: the texts of the "Window Title" and
		/// "Class Name" rules become these (the rules are added if missing); other rules stay.
		/// </summary>
		public void ReplaceMatchRules(string windowTitle, string windowClass)
		{
			if (MatchRules == null)
				MatchRules = new List<ProcessIdentifierMatchRule>();

			SetRuleText(WindowTitleRuleName, windowTitle);
			SetRuleText(ClassNameRuleName, windowClass);
		}

		private void SetRuleText(string name, string text)
		{
			ProcessIdentifierMatchRule rule = MatchRules.FirstOrDefault(r => r.Name == name);
			if (rule == null)
			{
				rule = new ProcessIdentifierMatchRule(name, new TextMatchData());
				MatchRules.Add(rule);
			}
			else if (rule.TextMatchData == null)
			{
				rule.TextMatchData = new TextMatchData();
			}
			rule.TextMatchData.Text = text ?? string.Empty;
		}

		public override string ToString()
		{
			return Enabled ? $"{ExePath} {Arguments}".Trim() : "(Disabled)";
		}
	}
}
