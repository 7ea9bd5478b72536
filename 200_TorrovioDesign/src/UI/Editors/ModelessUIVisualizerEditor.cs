/*
 * Uses the base editor's visualizer dialog, but has the property grid open it with the drop-down
 * edit style.
 */
using System.Drawing.Design;

namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// ModelessUIVisualizerEditor for the design time UI Visualizer.
	/// </summary>
	public class ModelessUIVisualizerEditor : BaseUIVisualizerEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) => UITypeEditorEditStyle.DropDown;
	}
}
