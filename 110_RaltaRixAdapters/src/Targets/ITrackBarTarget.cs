/*
 * Exposes a track bar's read-only minimum and maximum and its position as a settable integer, with
 * events for value changes and for releasing the slider.
 */
namespace RaltaRix.Adapters.Targets
{
	using System;


	/// <summary>
	/// Interface that provides programmatic access to a TrackBar framework node.
	/// </summary>
	[NormalizedEventsNameAttribute("Track Bar")]
	public interface ITrackBarTarget
		: IControlTarget
	{
		#region Properties
		int Minimum { get; }
		int Maximum { get; }
		int ValueAsInt { get; set; }
		#endregion

		#region Events
        event EventHandler ValueChanged;
        event EventHandler SliderReleased;
		#endregion
	}
}
