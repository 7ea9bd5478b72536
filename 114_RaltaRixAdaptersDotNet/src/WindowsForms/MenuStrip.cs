/*
 * Adds no members to VirtualMenuBar, so all behaviour is inherited. It only attaches a designer,
 * named by assembly-qualified type strings, and a toolbox bitmap taken from the Windows Forms
 * MenuStrip.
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

	[Designer("RaltaRix.Adapters.DotNet.WindowsForms.Design.MenuStripDesigner,RaltaRix.Adapters.DotNet.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmapAttribute(typeof(System.Windows.Forms.MenuStrip))]
	public class MenuStrip : VirtualMenuBar
	{
	}
}
