namespace RaltaRix.Adapters.Text.Automation
{
	public delegate void PartialScreenCreatedEventHandler(object sender, PartialScreenCreatedEventArgs args);

	public delegate void PartialScreenEventHandler(object sender, PartialScreenEventArgs args);
}
