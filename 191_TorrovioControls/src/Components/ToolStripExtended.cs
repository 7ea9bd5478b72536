/*
 * A ToolStrip whose Items override returns the base collection but attaches
 * ToolStripCollectionItemType and the CustomCollectionEditor. The control uses
 * CustomStripDesigner, and both are loaded by type name.
 */
using Torrovio.Controls.Components.ToolStrip.Attributes;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrovio.Controls.Components;

[Designer("Torrovio.Design.Designers.CustomStripDesigner, Torrovio.Design")]
[ToolboxBitmap(typeof(System.Windows.Forms.ToolStrip))]
public class ToolStripExtended :
	System.Windows.Forms.ToolStrip
{
	[ToolStripCollectionItemType]
	[Editor("Torrovio.Design.UI.Editors.CustomCollectionEditor, Torrovio.Design", typeof(System.Drawing.Design.UITypeEditor))]
	public override ToolStripItemCollection Items => base.Items;
}
