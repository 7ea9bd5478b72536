using System.ComponentModel;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// A check box of a web page (an input of type checkbox); the designer makes one for such an input.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class CheckBox : HtmlEventInputControl
    {
        /// <summary>
        /// Gets or sets whether the check box is checked.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
        public bool Checked
        {
            get
            {
                VerifyElement();
                return InputElement.Checked;
            }
            set
            {
                VerifyElement();
                InputElement.Checked = value;
            }
        }
    }
}
