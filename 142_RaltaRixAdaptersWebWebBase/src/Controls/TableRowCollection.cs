/*
 * Exposes a set of HTML elements as indexed TableRow controls. Both verify overrides run the base
 * checks first, then throw BaseApplicationException if the item at that index is not a row.
 */
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Design;
using RaltaRix.Adapters.Targets;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    [ListTypeAttribute(typeof (TableRow))] 
    public class TableRowCollection: BaseWebControlCollection
    {
        public TableRowCollection(VirtualHtmlCollection elements)
            : base(elements)
        {
        }

        #region Indexer

        /// <summary>
        /// Gets the TableRow at the indicated index if available. Otherwise, throws an exception.
        /// </summary>
        /// <param name="index">The index of the desired TableRow.</param>
        /// <returns>The TableRow at the indicated index.</returns>
        public new TableRow this[int index]
        {
            get
            {
                // The cast relies on VerifyControl having already rejected controls that are not
                // TableRow instances.
                return (TableRow) GetControlAtIndex(index);
            }
        }

        #endregion Indexer

        #region Override

        protected override void VerifyElement(VirtualHtmlElementTarget element, int index)
        {
            base.VerifyElement(element, index);
            IHtmlTableRowElementTarget tableRowElement = element as IHtmlTableRowElementTarget;
            // The message includes the failing index, for example "Element at index 2 is not a
            // IHtmlTableRowElementTarget."
            if (tableRowElement == null)
                throw new BaseApplicationException(string.Format("Element at index {0} is not a IHtmlTableRowElementTarget.", index));
        }

        protected override void VerifyControl(WebControl control, int index)
        {
            base.VerifyControl(control, index);
            TableRow tableRow = control as TableRow;
            // This check applies to the created control, while the check in VerifyElement applies
            // to the underlying element.
            if (tableRow == null)
                throw new BaseApplicationException(string.Format("Control at index {0} is not a TableRow.", index));
        }


        #endregion Override
    }
}
