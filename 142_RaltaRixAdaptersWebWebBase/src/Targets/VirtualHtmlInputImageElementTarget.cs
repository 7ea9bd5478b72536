/*
 * Input target for an image input that overrides only the virtual class name,
 * "HTMLInputImageElement"; alignment, source and alternate text come from the base.
 */
using System.Drawing;
using Torrovio.RaltaRix;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Virtual.Web.Interfaces;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.Image), "Image.bmp")]
	public class VirtualHtmlInputImageElementTarget : VirtualHtmlInputElementTarget
	{
		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputImageElement";}
		}

		#endregion
	}
}
