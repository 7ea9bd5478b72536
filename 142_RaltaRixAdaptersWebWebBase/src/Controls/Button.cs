using System;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// A button of a web page: an input of type button, submit or reset, or a button element. The designer
    /// makes one for an input button; it is clicked as any control is.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class Button : HtmlEventWebControl
    {
        /// <summary>
        /// Buttons attach to input and button element targets alike.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlElementTarget);
        }
    }
}
