#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;

using Torrovio.Remoting;

using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualCheckControl
	/// <summary>
	/// The check state of a virtual check box or radio button: every member is a call on the remote
	/// IVirtualCheckControl, and its CheckedChanged and CheckStateChanged are raised here.
	/// </summary>
	public abstract class VirtualCheckControl : VirtualControl, ICheckControlTarget
	{
		#region Private Members
		protected static readonly object CheckedChangedEvent			= new object();
		protected static readonly object CheckStateChangedEvent		= new object();

		IVirtualCheckControl			mVirtualCheckControl;
		#endregion

		#region Initialization
		/// <summary>
		/// Initializes the target.
		/// </summary>
		/// <param name="uri">URI for remote object activation</param>
		/// <param name="virtualControls">The remote object activated</param>
		/// <param name="container">The virtual container for this target.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			mVirtualCheckControl = (IVirtualCheckControl)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}
		#endregion

		#region Properties
		[Description("Gets whether the control changes its check state by itself when it is clicked.")]
		public bool AutoCheck
		{
			get { return mVirtualCheckControl.GetAutoCheck(ref mObjectId); }
		}

		[Description("Gets or sets whether the control is checked.")]
		public bool Checked
		{
			get { return mVirtualCheckControl.GetChecked(ref mObjectId); }
			set { mVirtualCheckControl.SetChecked(ref mObjectId, value); }
		}

		/// <summary>
		/// The remote check state has the same values as the Windows Forms one.
		/// </summary>
		[Description("Gets or sets the check state of the control.")]
		public System.Windows.Forms.CheckState CheckState
		{
			get { return (System.Windows.Forms.CheckState)mVirtualCheckControl.GetCheckState(ref mObjectId); }
			set { mVirtualCheckControl.SetCheckState(ref mObjectId, (RaltaRix.Virtual.Interfaces.CheckState)value); }
		}

		[Description("Gets whether the control has three check states.")]
		public bool ThreeState
		{
			get { return mVirtualCheckControl.GetThreeState(ref mObjectId); }
		}
		#endregion

		#region Event handlers
		private bool CheckedChangedEventHandler()
		{
			FireEvent( CheckedChangedEvent, EventArgs.Empty );
			return false;
		}

		private bool CheckStateChangedEventHandler()
		{
			FireEvent( CheckStateChangedEvent, EventArgs.Empty );
			return false;
		}
		#endregion

		#region CheckedChanged
		[Description("Occurs when the Checked property changes.")]
		public event EventHandler CheckedChanged
		{
			add
			{
				AddEventHandler( CheckedChangedEvent, value );
				if( !SubscribedEvents.Contains( CheckedChangedEvent ) ) 
				{
					mVirtualCheckControl.CheckedChanged += new VirtualEventDelegate( CheckedChangedEventHandler );
					SubscribedEvents.Add(CheckedChangedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( CheckedChangedEvent, value );
				if( !IsEventHandlerRegister( CheckedChangedEvent ) && SubscribedEvents.Contains( CheckedChangedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualCheckControl.CheckedChanged -= new VirtualEventDelegate( CheckedChangedEventHandler );
					}
					SubscribedEvents.Remove(CheckedChangedEvent);
				}
			}
		}
		#endregion
		#region CheckStateChanged
		[Description("Occurs when the CheckState property changes.")]
		public event EventHandler CheckStateChanged
		{
			add
			{
				AddEventHandler( CheckStateChangedEvent, value );
				if( !SubscribedEvents.Contains( CheckStateChangedEvent ) ) 
				{
					mVirtualCheckControl.CheckStateChanged += new VirtualEventDelegate( CheckStateChangedEventHandler );
					SubscribedEvents.Add(CheckStateChangedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( CheckStateChangedEvent, value );
				if( !IsEventHandlerRegister( CheckStateChangedEvent ) && SubscribedEvents.Contains( CheckStateChangedEvent ) ) 
				{
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualCheckControl.CheckStateChanged -= new VirtualEventDelegate( CheckStateChangedEventHandler );
					}
					SubscribedEvents.Remove(CheckStateChangedEvent);
				}
			}
		}
		#endregion
	}
	#endregion
}
