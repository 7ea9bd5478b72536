namespace Torrovio.Applications.Recording.Services
{
	/// <summary>
	/// The possible modes the RecordingBox button can be in to drive user behaviors.
	/// </summary>
	public enum ButtonMode
	{
		/// <summary>
		/// The button is in the process of interrogating the targeted control and not ready for user interaction yet.
		/// </summary>
		NotReady,
		/// <summary>
		/// A control or target has been set, and it is available to record for automatic steps or individual value members and actions.
		/// </summary>
		Targeted,
		/// <summary>
		/// The RecordingBox has determined what target is best for recording, based on mouse position and target availability.
		/// </summary>
		Automatic
	}
}
