/*
 * Shows the base editor's visualizer dialog, and has the property grid open it as a modal dialog.
 */
using System.Drawing.Design;

namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// ModalUIVisualizerEditor for the design time UI Visualizer.
	/// </summary>
	public class ModalUIVisualizerEditor : BaseUIVisualizerEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;
	}
}
