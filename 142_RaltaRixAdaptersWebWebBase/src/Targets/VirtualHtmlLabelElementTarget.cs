/*
 * Label target that reports the virtual class name "HTMLLabelElement" and exposes the form it
 * belongs to. That form is resolved through the base's GetFormElement on every read.
 */
using RaltaRix.Adapters.Targets;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlLabelElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Label))]
	[ToolboxItem(false)]
	public class VirtualHtmlLabelElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlLabelElementTarget
	{

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLLabelElement";}
		}

		#endregion
		#region IHtmlLabelElementTarget Members

		[Browsable(false)]
		public RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFormElementTarget FormElement
		{
			get{return GetFormElement();}
		}

		#endregion
	}
}
