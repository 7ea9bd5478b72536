/*
 * Typed collection of Form controls built over an HtmlElementCollection. Both Verify overrides add
 * a type check on top of the base checks. They throw BaseApplicationException naming the offending
 * index when an element is not an HtmlFormElement or a control is not a Form. The indexer casts
 * the control at an index back to Form.
 */
using RaltaRix.Design;

namespace RaltaRix.Adapters.Web.Controls
{
    [ListType(typeof(Form))]
    public class FormCollection : BaseWebControlCollection
    {
        #region Constructors

        public FormCollection(HtmlElementCollection elements)
            : base(elements, null)
        {
        }

        #endregion Constructors
        #region base class overrides

        protected override void VerifyElement(HtmlElement element, int index)
        {
            base.VerifyElement(element, index);

            if (!(element is HtmlFormElement))
            {
                throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Element at index {0} is not an HtmlFormElement.", index));
            }
        }

        protected override void VerifyControl(WebControl control, int index)
        {
            base.VerifyControl(control, index);

            if (!(control is Form))
            {
                throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Control at index {0} is not a Form.", index));
            }
        }

        #endregion base class overrides
        #region Indexers

        public Form this[int index]
        {
            get { return (Form)GetControlAtIndex(index); }
        }

        #endregion Indexers
    }
}
