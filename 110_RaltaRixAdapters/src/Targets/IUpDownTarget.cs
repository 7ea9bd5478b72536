/*
 * Exposes an up-down control's read-only minimum and maximum and its current value as a settable
 * integer.
 */
namespace RaltaRix.Adapters.Targets
{
	/// <summary>
	/// Interface that provides programmatic access to a UpDown framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Up Down")]
	public interface IUpDownTarget
		: IControlTarget
	{
		#region Properties
		int Maximum { get; }
		int Minimum { get; }
		int ValueAsInt { get; set; }
		#endregion
	}
}
