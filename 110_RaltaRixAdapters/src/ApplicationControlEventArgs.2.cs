namespace RaltaRix.Adapters
{
	public delegate void ApplicationControlHandler(ApplicationControlEventArgs args);
}
