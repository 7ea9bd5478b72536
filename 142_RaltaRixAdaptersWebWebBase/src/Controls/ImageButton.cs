/*
 * Represents an image-style input button on a web page, bound to an input element target and
 * marked as a credential button for assisted sign-on. Apart from the overrides here, all of its
 * behaviour comes from Input.
 */
using System;
using System.Drawing;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Virtual;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Encapsulates an HTMLInputButton control.
    /// </summary>
    [ToolboxBitmap(typeof(ImageButton), "ImageButton.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ImageButton : Input , RaltaRix.ApplicationFramework.AssistedSignOn.ICredentialButton
    {
        /// <summary>
        /// Accepts only input element targets, the same type other Input-based controls use.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlInputElementTarget);
        }

        #region State restoration for object explorer

        /// <summary>
        /// Adds nothing to the base handling of deserialization and passes the sender on unchanged.
        /// </summary>
        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);
        }
        #endregion
    }
}
