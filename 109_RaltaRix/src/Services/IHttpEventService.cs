namespace RaltaRix.Services
{
    /// <summary>
    /// Exposes OnEventReceived, an HttpEventHandler event for incoming HTTP events.
    /// </summary>
    public interface IHttpEventService
    {
        event HttpEventHandler OnEventReceived;
    }
}
