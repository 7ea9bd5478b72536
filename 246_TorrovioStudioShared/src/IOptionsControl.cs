namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// A page of the options dialog (its control), as the options manager makes it for an options type.
    /// </summary>
    public interface IOptionsControl
    {
    }
}
