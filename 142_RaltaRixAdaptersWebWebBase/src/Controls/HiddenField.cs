using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Encapsulates an HTMLInputText control.
    /// </summary>
    /// <example>
    /// C# sample code that shows using HiddenField:
    /// <code lang="c#">
    /// string input = readyToTradeSymbol.Value;
    /// </code>
    /// </example>
    [ToolboxBitmap(typeof(HiddenField), "HiddenField.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class HiddenField : Input
    {
        protected override Type GetAllowedTargetType()
        {
            // Binds to the same input element target type as the other input controls. Nothing
            // here narrows it to hidden inputs.
            return typeof(IHtmlInputElementTarget);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Required)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IHtmlInputElementTarget HiddenElement
        {
            get
            {
                // Public but hidden from the designer and from IntelliSense. Returns null when the
                // element is not an input target.
                return Element as IHtmlInputElementTarget;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Recommended)]
        public string DefaultValue
        {
            
            get
            {
                VerifyElement();
                // DefaultValue is the value the element was loaded with, kept apart from the
                // current Value below.
                return HiddenElement.DefaultValue;
            }
            set
            {
                VerifyElement();
                HiddenElement.DefaultValue = value;
            }
        }

        /// <summary>
        /// Retrieves or sets the current value of the hidden field.
        /// </summary>
        /// <value>The current value.</value>
        /// <example>
        /// C# sample code that shows how to use Value:
        /// <code lang="C#">
        /// string input = readyToTradeSymbol.Value;
        /// </code>
        /// </example>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Basic)]
        [Sensitive]
        public string Value
        {
            get
            {
                VerifyElement();
                // VerifyElement must run before HiddenElement is dereferenced, because
                // HiddenElement returns null without an input target.
                return HiddenElement.Value;
            }
            set
            {
                VerifyElement();
                HiddenElement.Value = value;
            }
        }
    }
}
