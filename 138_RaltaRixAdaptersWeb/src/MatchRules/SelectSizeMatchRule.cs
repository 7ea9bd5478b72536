/*
 * Matches a select element by its size value. Initialize records the size of the sample element,
 * IsMatch requires a candidate's size to equal it and traces any difference, and ToJavascript
 * outputs the size as a numeric JSON property descriptor.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check size of control
    ///</summary>
    [Description("Select Size Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlSelectElement))]
    public class SelectSizeMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected size; it is 0 until initialized or set.
        /// </summary>
        private int mSize;

        ///<summary>
        /// rule to check size of control
        ///</summary>
        public int Size
        {
            get { return mSize; }
            set { mSize = value; }
        }
        public override bool IsMatch(ITarget target)
        {
            bool match = false;
            HtmlSelectElement select = target as HtmlSelectElement;
            if (select != null)
            {
                // Plain integer equality with no tolerance: a stored 5 rejects a select of size 4.
                match = (select.Size == this.Size);
                if (!match)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Size: {1}, Target Size: {2}", GetType().Name, Size, select.Size));
                }
            }


            return match;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlSelectElement select = (HtmlSelectElement)target;
            this.Size = select.Size;
        }

        public string ToJavascript()
        {
            // The size is unquoted, so 5 produces {"type":"property","property":"size","value":5}.
            return string.Format(@"{{""type"":""property"",""property"":""size"",""value"":{0}}}", this.Size);
        }
    }
}
