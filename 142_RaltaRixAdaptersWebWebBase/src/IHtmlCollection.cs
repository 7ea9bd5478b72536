namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// A collection of the objects of a web page read by position (the options of a select, say).
    /// </summary>
    public interface IHtmlCollection
    {
        /// <summary>Gets how many objects the collection holds.</summary>
        int Length { get; }

        /// <summary>Gets the object at the given position.</summary>
        object this[int i] { get; }
    }
}
