namespace RaltaRix.Services
{
	/// <summary>
	/// Delegate for HTTP events, used by IHttpEventService.OnEventReceived.
	/// </summary>
	public delegate void HttpEventHandler(object sender, HttpEventArgs args);
}
