/*
 * Declares a Lightning table target that adds no members and takes all of its behavior from
 * VirtualHtmlTableElementTarget.
 */
using System.ComponentModel;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.SalesForceLightning.Targets;
using RaltaRix.Virtual.Web.SalesForceLightning.Interfaces;
using RaltaRix.Adapters.Web.WebBase.Controls;
namespace RaltaRix.Adapters.Web.SalesForceLightning.Targets
{
	/// <summary>
	/// The designer attribute pairs it with the HTML table element designer, and ToolboxItem(false)
	/// keeps it from appearing as a toolbox item.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[global::System.Drawing.ToolboxBitmapAttribute(typeof(Table))]
	[ToolboxItem(false)]
	public class VirtualLightningTableTarget : VirtualHtmlTableElementTarget
	{
	}
}
