/*
 * Represents a table head cell by reusing the whole cell wrapper unchanged; only the reported
 * virtual class name differs.
 */
using System.ComponentModel;
using RaltaRix.Virtual.Web;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	///<summary>
	///A wrapper class around a COM-visible native virtual html table head cell element.
	///</summary>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTableCellElementTarget"/>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableCellElementTarget"/>
	///<remarks>This object derives from VirtualHtmlTableCellElementTarget and does not provide any additional functionality.</remarks>
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableCellElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualHtmlTableHeadCellElementTarget : VirtualHtmlTableCellElementTarget
	{
		///<seealso cref="RaltaRix.Adapters.Targets.ITarget.VirtualClassName"/>
		public override string VirtualClassName
		{
			// Reports HTMLTableHeadCellElement instead of the inherited HTMLTableCellElement, and
			// every other member comes from the cell target.
			[System.Diagnostics.DebuggerStepThrough]
			get { return "HTMLTableHeadCellElement"; }
		}
	}
}
