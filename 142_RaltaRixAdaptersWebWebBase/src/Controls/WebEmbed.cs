/*
 * Exposes an HTML embed element to automation through a web control: the accepted target type is
 * limited to the embed interface, and the read-only name and source properties read the underlying
 * element after a verification call.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    public class WebEmbed : WebControl
    {
        #region Protected Methods
        /// <summary>
        /// Overrides the base hook that names which target type this control accepts.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IHtmlEmbedElementTarget);
        }
        #endregion
        #region Public Properties
        [MemberVisibility(MemberVisibilityLevel.AutomationOnly)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected VirtualHtmlEmbedElementTarget EmbedElement
        {
            get
            {
                // The as cast gives null rather than throwing when Element is not a
                // VirtualHtmlEmbedElementTarget.
                return Element as VirtualHtmlEmbedElementTarget;
            }
        }
        [MemberVisibility(MemberVisibilityLevel.Stable)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HtmlName
        {
            get
            {
                // VerifyElement is called first in each getter, before EmbedElement is
                // dereferenced.
                this.VerifyElement();
                return this.EmbedElement.Name;
            }
        }
        [MemberVisibility(MemberVisibilityLevel.Stable)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string HtmlSrc
        {
            get
            {
                this.VerifyElement();
                return this.EmbedElement.Src;
            }
        }
        #endregion
    }
}
