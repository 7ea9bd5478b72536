/*
 * A table header cell that takes all its behaviour from HtmlTableCellElement and differs only in
 * the designer and toolbox bitmap attributes that tie it to the TableHeadCell control.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web
{
	[Designer("RaltaRix.Adapters.Web.Design.HtmlTableCellElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxItem(false), ToolboxBitmap(typeof(TableHeadCell))]
	public class HtmlTableHeadCellElement : HtmlTableCellElement
	{

	}
}
