namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    /// <summary>
    /// An element of the table designer's layout: a row or a nested section, as held in the
    /// TableElements of a table or section container.
    /// </summary>
    public interface ITableElement
    {
    }
}
