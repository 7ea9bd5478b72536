using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>How an excluded process is recognized.</summary>
	public enum ExcludedProcessMatch
	{
		Name,
		CommandLine
	}

	/// <summary>
	/// A process an adapter or a target factory leaves alone, named by its program name or its whole command line.
	/// </summary>
	[Serializable]
	public class ExcludedProcess
	{
		public ExcludedProcess()
		{
		}

		public ExcludedProcess(ExcludedProcessMatch match, string text)
		{
			Match = match;
			Text = text;
		}

		public ExcludedProcessMatch Match { get; set; }

		public string Text { get; set; }

		/// <summary>
		/// True if the process is this one: the program name compares without ".exe" and without regard to case,
		/// the command line without regard to case and surrounding spaces.
		/// </summary>
		public bool IsMatch(IWindowsProcess process)
		{
			if (process == null || Text == null)
				return false;

			return Match == ExcludedProcessMatch.Name
				? string.Equals(ProgramName(process.Name), ProgramName(Text), StringComparison.OrdinalIgnoreCase)
				: string.Equals((process.CommandLine ?? string.Empty).Trim(), Text.Trim(), StringComparison.OrdinalIgnoreCase);
		}

		private static string ProgramName(string name)
		{
			name = (name ?? string.Empty).Trim();
			return name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? Path.GetFileNameWithoutExtension(name) : name;
		}

		public override string ToString()
		{
			return $"{Match}: {Text}";
		}
	}

	/// <summary>
	/// The processes an adapter does not hook, or a target factory makes no targets for.
	/// </summary>
	[Serializable]
	public class ExcludedProcessList : Collection<ExcludedProcess>
	{
		/// <summary>Excludes every process of the program the process runs.</summary>
		public void ExcludeProcessByName(IWindowsProcess process)
		{
			Exclude(new ExcludedProcess(ExcludedProcessMatch.Name, process.Name));
		}

		/// <summary>Excludes the processes started with the command line the process was started with.</summary>
		public void ExcludeProcessByCommandLine(IWindowsProcess process)
		{
			Exclude(new ExcludedProcess(ExcludedProcessMatch.CommandLine, process.CommandLine));
		}

		/// <summary>True if an entry of the list names the process.</summary>
		public bool IsExcluded(IWindowsProcess process)
		{
			return this.Any(entry => entry.IsMatch(process));
		}

		private void Exclude(ExcludedProcess entry)
		{
			if (!this.Any(e => e.Match == entry.Match && string.Equals(e.Text, entry.Text, StringComparison.OrdinalIgnoreCase)))
				Add(entry);
		}
	}
}
