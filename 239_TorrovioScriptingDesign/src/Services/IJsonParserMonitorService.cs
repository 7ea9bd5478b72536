namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Keeps the parse types of json parser components in step with their schemas.
    /// </summary>
    public interface IJsonParserMonitorService
    {
    }
}
