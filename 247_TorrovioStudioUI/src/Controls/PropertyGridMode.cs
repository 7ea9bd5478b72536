namespace Torrovio.Studio.UI.Controls
{
	/// <summary>
	/// Modes of the <see cref="PropertyGrid"/> control
	/// </summary>
	public enum PropertyGridMode
	{
		/// <summary>
		/// Design mode
		/// </summary>
		DesignComponent,
		/// <summary>
		/// Codbehind Property Mode
		/// </summary>
		Component
	}
}
