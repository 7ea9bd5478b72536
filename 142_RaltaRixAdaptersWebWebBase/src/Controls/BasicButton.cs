using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// A button element (&lt;button&gt;) of a web page, the control the button element designer makes; it is
    /// clicked as any control is. RaltaRix.Adapters.Web.Controls.BasicButton is its counterpart on the IE elements.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class BasicButton : WebControl
    {
        /// <summary>
        /// Basic buttons attach to button element targets.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlButtonElementTarget);
        }
    }
}
