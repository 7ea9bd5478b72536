namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Gives a new id, unique in the workspace, made with the given prefix (the part of an id before its hyphen).
    /// </summary>
    public interface IUniqueIdGenerator
    {
        string Generate(string prefix);
    }
}
