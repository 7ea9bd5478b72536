/*
 * Pairs a required parameter name with an optional value, and the debugger shows it by name.
 */
namespace Torrovio.ProjectOverview.Models
{
	using System.Diagnostics;

	[DebuggerDisplay("{ParameterName}")]
	public class FittingModel
	{
		public FittingModel(string parameterName)
			: this(parameterName, null)
		{
		}

		public FittingModel(string parameterName, string? parameterValue)
		{
			// Blank or whitespace names throw ArgumentNullException, even when the name is not
			// null.
			if (string.IsNullOrWhiteSpace(parameterName)) throw new System.ArgumentNullException(nameof(parameterName));
			this.ParameterName = parameterName;
			this.ParameterValue = parameterValue;
		}

		public string ParameterName { get; set; }

		public string? ParameterValue { get; set; }

		/// <summary>
		/// False for both a null value and an empty one.
		/// </summary>
		public bool HasValue => !string.IsNullOrEmpty(this.ParameterValue);
	}
}
