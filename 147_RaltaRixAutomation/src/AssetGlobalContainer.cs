/*
 * Declares an asset variant of GlobalContainer that adds no members of its own. Its attributes
 * hide it from the toolbox, designer and property viewer, and mark it as neither runnable nor
 * importable.
 */
using System.Drawing;

using RaltaRix.Automation;
using Torrovio.RaltaRix;
using RaltaRix.Design;

namespace RaltaRix.Automation
{
	[ToolboxBitmap(typeof(GlobalContainer), "GlobalContainer.ico")]
	[System.ComponentModel.DesignTimeVisible(false)]
	[System.ComponentModel.ToolboxItem(false)]
	[Runnable(false)]
	[Importable(false)]
	[ToolboxCategory(ToolboxCategoryFilter.AssetGlobalContainer)]
	[DesignComponentInfo(DesignComponentKind.AssetGlobalContainer)]
	[PropertyViewer(false)]
	public class AssetGlobalContainer : GlobalContainer 
	{
		public AssetGlobalContainer() 
		{
		}
	}
}
