using System;
using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.ApplicationFramework.AssistedSignOn;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// Represents an automation-ready Button control.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(System.Windows.Forms.Button))]
    public class Button : RaltaRix.Adapters.Controls.Control, ICredentialButton
    {
        /// <summary>
        /// Gets the type of target to which this control is able to attach.
        /// </summary>
        /// <returns>A type representing the type of target.</returns>
        protected override Type GetAllowedTargetType()
        {
            // Limits attachment to targets assignable to IButtonTarget, the type this control
            // reports as allowed.
            return (typeof(IButtonTarget));
        }
        /// <summary>
        /// Called when deserialization is complete.
        /// </summary>
        /// <param name="sender">The object that is raising the event.</param>
        public override void OnDeserializationComplete(object sender)
        {
            // Adds nothing to the base behaviour, but keeps an override point for button-specific
            // post-load setup.
            base.OnDeserializationComplete(sender);
        }

        /// <summary>
        /// Initializes a new instance of the Button class.
        /// </summary>
        public Button()
        {
        }
    }
}
