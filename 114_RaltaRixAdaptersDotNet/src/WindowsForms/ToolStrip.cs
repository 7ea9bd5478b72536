/*
 * Adds no members to VirtualToolBar, so all behaviour is inherited. It only attaches the virtual
 * toolbar designer, named by assembly-qualified type strings, and the Windows Forms ToolStrip
 * toolbox bitmap.
 */
namespace RaltaRix.Adapters.DotNet.WindowsForms
{
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using RaltaRix;
	using RaltaRix.Adapters.Virtual.VirtualTargets;
	using RaltaRix.Adapters.Windows;
	using RaltaRix.Adapters.Windows.WindowsTargets;
	using RaltaRix.Design;
	using RaltaRix.Diagnostics;
	using RaltaRix.TypeManagement;

	using Torrovio.Remoting;

	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualToolBarDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.ToolStrip))]
	public class ToolStrip : VirtualToolBar
	{
	}
}
