/*
 * Matches an HTML table by its border width. Initialize copies the table's Border into the rule,
 * and IsMatch compares each candidate table's Border against that value, tracing the stored and
 * target values on failure. ToJavascript sends the same number as a property descriptor for
 * matching in script.
 */
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
    [Description("Table Border Match Rule"), DesignerCategory("Code"), ToolboxItem(false),
    MatchRule(typeof(HtmlTableElement))]
    ///<summary>
    /// table border size, found in the Table tag item border="number", where you set the size in the number value.
    ///</summary>
    public class TableBorderMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Expected border; it stays 0 until initialized, which then matches only tables whose
        /// Border reads as 0.
        /// </summary>
        private int mBorder;

        ///<summary>
        /// table border size, found in the Table tag item border="number", where you set the size in the number value.
        ///</summary>
        public int Border
        {
            get { return mBorder; }
            set { mBorder = value; }
        }

        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlTableElement table = target as HtmlTableElement;
            if (table != null)
            {
                // Targets that are not tables return false without a trace; for tables only an
                // exact integer match passes.
                isMatch = (this.Border == table.Border);
                if (!isMatch)
                {
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
                        string.Format("{0} failed - Border: {1}, Target Border: {2}", GetType().Name, Border, table.Border));
                }
            }

            return isMatch;
        }

        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableElement table = (HtmlTableElement)target;
            this.Border = table.Border;
        }

        public string ToJavascript()
        {
            // The border is written as a bare number, so 1 gives
            // {"type":"property","property":"border","value":1}.
            return string.Format(@"{{""type"":""property"",""property"":""border"",""value"":{0}}}", Border);        
        }
    }
}
