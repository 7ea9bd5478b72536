namespace RaltaRix.Server.Events
{
	/// <summary>
	/// Delegate signature shared by every window-hook event in IEventDataService.
	/// </summary>
	public delegate void WinHookEventHandler(object sender, IWinHookEventArgs args);
}
