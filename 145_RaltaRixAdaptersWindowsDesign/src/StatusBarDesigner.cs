namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Designer for status bar windows; they are matched as windows are.
	/// </summary>
	public class StatusBarDesigner : WindowDesigner
	{
	}
}
