namespace RaltaRix.Adapters.Text
{
    /// <summary>
    /// What the autopilot learns of a text adapter: its current screen and the fields on it.
    /// </summary>
    public interface ITextAutopilotInfoProvider : IAutopilotInfoProvider
    {
    }
}
