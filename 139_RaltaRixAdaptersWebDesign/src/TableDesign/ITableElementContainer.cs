/*
 * Declares what a table element container exposes: its child elements and last row index.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    public interface ITableElementContainer
    {
        IList<ITableElement> TableElements { get; }
        int LastRowIndex { get; }
    }
}
