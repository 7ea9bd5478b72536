/*
 * Matches a select element by whether it allows multiple selection. Initialize copies the flag
 * from the sample element, IsMatch compares each candidate's flag against it and traces a
 * mismatch, and ToJavascript writes the flag as a JSON boolean property descriptor.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    ///<summary>
    /// rule to check to see if control allows multiple selection.
    ///</summary>
    [Description("Select Is Multiple Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlSelectElement))]
    public class SelectMultipleMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected flag; it defaults to false, so an uninitialized rule matches single-selection
        /// boxes.
        /// </summary>
        private bool mIsMultiple;

        ///<summary>
        /// rule to check to see if control allows multiple selection.
        ///</summary>
        public bool IsMultiple
        {
            get { return mIsMultiple; }
            set { mIsMultiple = value; }
        }


        public override bool IsMatch(ITarget target)
        {
            bool match = false;
            HtmlSelectElement select = target as HtmlSelectElement;
            if (select != null)
            {
                // Both true and false are meaningful values, so a candidate matches only when its
                // flag equals the stored one exactly.
                match = (select.Multiple == this.IsMultiple);
                if (!match)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Multiple: {1}, Target Multiple: {2}", GetType().Name, IsMultiple, select.Multiple));
                }
            }


            return match;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlSelectElement select = (HtmlSelectElement)target;
            this.IsMultiple = select.Multiple;
        }

        public string ToJavascript()
        {
            // Boolean.ToString gives True or False, and lowering it yields a bare JSON literal,
            // for example {"type":"property","property":"multiple","value":true}.
            return string.Format(@"{{""type"":""property"",""property"":""multiple"",""value"":{0}}}", this.IsMultiple.ToString().ToLower());
        }
    }

}
