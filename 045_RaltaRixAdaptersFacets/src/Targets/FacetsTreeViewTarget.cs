using System.Windows.Forms;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Targets;

using RaltaRix.Virtual.Interfaces;
using System.ComponentModel.Design;


using RaltaRix.TypeManagement;
using Target = RaltaRix.Adapters.Target;

namespace RaltaRix.Adapters.Facets.Targets
{
	/// <summary>
	/// This target represents a TreeView control in a Win32 Window.
	/// </summary>
	[
    System.ComponentModel.Designer("RaltaRix.Adapters.Facets.Design.FacetsTreeViewDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design"),
	]
	public class FacetsTreeViewTarget : RaltaRix.Adapters.Windows.Targets.TreeView
	{

	}
}
