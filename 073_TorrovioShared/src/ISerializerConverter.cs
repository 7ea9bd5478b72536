namespace Torrovio.Shared
{
    /// <summary>
    /// Marks a converter that <see cref="ISerializerService"/> can use; the serializer takes only those that are
    /// also Json.NET JsonConverters.
    /// </summary>
    public interface ISerializerConverter
    {
    }
}
