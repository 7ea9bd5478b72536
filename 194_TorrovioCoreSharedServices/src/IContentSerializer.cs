namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Writes the content of an open workspace file (by its uri) to the file.
    /// </summary>
    public interface IContentSerializer
    {
        void SerializeContent(string uri);
    }
}
