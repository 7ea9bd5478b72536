/*
 * Re-declares DropDownItems, returning the base collection unchanged, to attach
 * StripDropDownButtonCollectionItemType and the CustomCollectionEditor loaded by type name from
 * Torrovio.Design.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Torrovio.Controls.Components.Attributes;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.Common;

[ExcludeFromCodeCoverage]
public class ToolStripSplitButtonEx : ToolStripSplitButton
{
	[StripDropDownButtonCollectionItemType]
	[Editor("Torrovio.Design.UI.Editors.CustomCollectionEditor, Torrovio.Design", typeof(System.Drawing.Design.UITypeEditor))]
	public new ToolStripItemCollection DropDownItems => base.DropDownItems;
}
