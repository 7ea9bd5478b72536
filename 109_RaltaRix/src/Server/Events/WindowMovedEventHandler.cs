namespace RaltaRix.Server.Events
{
	/// <summary>
	/// Delegate for the window move/size started and ended events, carrying IWindowMoveEventArgs.
	/// </summary>
	public delegate void WindowMoveEventHandler(object sender, IWindowMoveEventArgs args);
}
