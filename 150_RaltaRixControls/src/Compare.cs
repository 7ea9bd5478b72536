/*
 * Static yes/no checks that steps can connect to as bool methods: an empty-string test, a null
 * test and a text equality test.
 */
using RaltaRix.Automation;
using RaltaRix.Design;

namespace RaltaRix.Controls
{
    public class Compare
    {
        [ConnectableType("RaltaRix.Automation.ConnectableBoolMethod", "RaltaRix.Automation")]
        [ToolboxItemBitmap("RaltaRix.Controls.Compare.bmp")]
        public static bool IsEmptyString(string text)
        {
            // A null string is not equal to the empty string, so null returns false here; IsNull
            // covers that case.
            if (text == string.Empty || text == "")
                return true;
            else
                return false;
        }
        [ConnectableType("RaltaRix.Automation.ConnectableBoolMethod", "RaltaRix.Automation")]
        [ToolboxItemBitmap("RaltaRix.Controls.Compare.bmp")]
        public static bool IsNull(object value)
        {
            if (value == null)
                return true;
            else
                return false;
        }
        [ConnectableType("RaltaRix.Automation.ConnectableBoolMethod", "RaltaRix.Automation")]
        [ToolboxItemBitmap("RaltaRix.Controls.Compare.bmp")]
        public static bool IsSameText(string text1, string text2, bool ignoreCase)
        {
            // string.Compare treats two nulls as equal and null as smaller than any string. So
            // IsSameText(null, null, x) is true, while null against "" is false. Comparisons use
            // the current culture.
            int result = string.Compare(text1, text2, ignoreCase);
            if (result == 0)
                return true;
            else
                return false;
        }
    }
}
