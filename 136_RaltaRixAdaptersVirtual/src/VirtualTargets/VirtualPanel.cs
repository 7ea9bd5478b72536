using System.Drawing;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// VirtualPanel serves as an object container in the Control Tree
	/// <!--IPC:True-->
	/// </summary>	
    [System.Drawing.ToolboxBitmap( typeof(System.Windows.Forms.Panel))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualPanelDesigner,RaltaRix.Adapters.Virtual.Design",
		"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
	public class VirtualPanel : VirtualControl, IPanelTarget
	{
        public VirtualPanel()
        { }
    }
}
