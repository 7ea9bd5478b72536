namespace RaltaRix.Adapters.Targets
{
	using System.Windows.Forms;

	/// <summary>
	/// Represents the method that handles tree grid cell events.
	/// </summary>
	public delegate void TreeGridTargetEventHandler(object sender, TreeGridEventArgs args);
}
