/*
 * A StatusStrip whose Items override returns the base collection but attaches
 * StatusStripCollectionItemType and the CustomCollectionEditor. The control uses
 * CustomStripDesigner, and both are loaded by type name.
 */
using System.ComponentModel;
using System.Drawing;
using Torrovio.Controls.Components.StatusStrip.Attribute;
using System.Windows.Forms;

namespace Torrovio.Controls.Components;

[Designer("Torrovio.Design.Designers.CustomStripDesigner, Torrovio.Design")]
[ToolboxBitmap(typeof(System.Windows.Forms.StatusStrip))]
public class StatusStripExtended :
	System.Windows.Forms.StatusStrip
{
	[StatusStripCollectionItemType]
	[Editor("Torrovio.Design.UI.Editors.CustomCollectionEditor, Torrovio.Design", typeof(System.Drawing.Design.UITypeEditor))]
	public override ToolStripItemCollection Items => base.Items;
}
