using System;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Targets;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase;
using System.Windows.Forms;
using RaltaRix.Utility;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	/// <summary>
	/// Radio-button target that maps check-control members onto the native Checked flag. CheckState
	/// has two states only: Checked maps to true and anything else maps to false. AutoCheck and
	/// ThreeState are fixed to false. The two events store handlers under their own static keys
	/// through the base's handler list.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.RadioButton), "RadioButton.bmp")]
	public class VirtualHtmlInputRadioElementTarget : VirtualHtmlInputElementTarget, IRadioButtonTarget
	{
		protected static readonly object CheckedChangedEvent = new object();
		protected static readonly object CheckStateChangedEvent = new object();

		#region Properties

		#region ITarget Members
		
		public override string VirtualClassName
		{
			get{return "HTMLInputRadioElement";}
		}

		#endregion
		#region ICheckControlTarget Members

		[Browsable(false)]
		public bool AutoCheck
		{
			get{return false;}
		}

		[Browsable(false)]
		public CheckState CheckState
		{
			// Reading never yields Indeterminate; it is Checked or Unchecked according to the
			// native flag.
			get{return this.Checked ? CheckState.Checked :  CheckState.Unchecked;}
			// Indeterminate and Unchecked both clear the flag, so setting Indeterminate then
			// reading gives Unchecked.
			set{this.Checked = value == CheckState.Checked;}
		}

		[Browsable(false)]
		public bool ThreeState
		{
			get{return false;}
		}

		#endregion
		#endregion

		#region Events

		#region ICheckControlTarget Members

		public event EventHandler CheckedChanged
		{
			add{this.AddEventHandler(CheckedChangedEvent, value);}
			remove{this.RemoveEventHandler(CheckedChangedEvent, value);}
		}

		public event EventHandler CheckStateChanged
		{
			add{this.AddEventHandler(CheckStateChangedEvent, value);}
			remove{this.RemoveEventHandler(CheckStateChangedEvent, value);}
		}

		#endregion
		#endregion
	}
}
