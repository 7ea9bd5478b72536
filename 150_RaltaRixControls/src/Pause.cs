using System.ComponentModel;
using System.Threading;
using System.ComponentModel.Design;
using System.Drawing;
using RaltaRix.TypeManagement;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Services;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Custom component used to pause the thread of execution.
	/// </summary>
	[ToolboxBitmap(typeof(Pause), "Pause.bmp")]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]    
	public class Pause : Component
	{
		#region Declarations
		private System.ComponentModel.Container components;
		/// <summary>
		/// Matches DefaultValue(2000), so the designer treats 2000 as unchanged.
		/// </summary>
		private int mMilliseconds = 2000;
		#endregion

		#region Constructors
		/// <summary>
		///   Required designer variable.
		/// </summary>
		public Pause(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}
		public Pause()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}
		
		#endregion

		#region Class Generated Code Blocks
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Number of milliseconds to pause execution.
		/// </summary>
		[Description("Pause interval in milliseconds.")]
			[DefaultValue(2000)]
			public int Milliseconds
		{
			get
			{
				return mMilliseconds;
			}
			set
			{
				mMilliseconds = value;
			}
		}
		
		#endregion

		#region Methods
		/// <summary>
		/// Pause the current thread of execution.
		/// </summary>
			public void Sleep()
		{
			// Blocks the calling thread; on a UI thread the window stops responding until it
			// returns. 0 only gives up the time slice, -1 waits forever, and other negative values
			// throw ArgumentOutOfRangeException.
			Thread.Sleep(mMilliseconds);
		}
		/// <summary>
		/// Pause the current thread of execution.
		/// </summary>
		/// <param name="milliseconds">Milliseconds to pause thread of execution.</param>
			public void Sleep(int milliseconds)
		{
			// The argument follows the same Thread.Sleep rules; the Milliseconds property is not
			// used here.
			Thread.Sleep(milliseconds);
		}
		#endregion
	}
}
