#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrovio.Remoting;

using RaltaRix.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;

using Value=System.Int32;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualTrackBar
	[ToolboxBitmap(typeof(TrackBar))]	
	[Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualTrackBarDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]	
	public class VirtualTrackBar : VirtualControl, ITrackBarTarget
	{
	#region Private Members
		/// <summary>
		/// These are keys for the handler store and SubscribedEvents. One shared object per event
		/// kind serves all instances, and keys are matched by reference.
		/// </summary>
		protected static readonly object ValueChangedEvent					= new object();
		protected static readonly object SliderReleasedEvent				= new object();

		/// <summary>
		/// This is set in Initialize. Every member below goes through it, so none may be used
		/// before initialization.
		/// </summary>
		IVirtualTrackBar				mVirtualTrackBar;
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
			// The field is assigned before base.Initialize, in the same order as the other
			// wrappers.
			mVirtualTrackBar = (IVirtualTrackBar)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}
	#endregion
		#region Value
		/// <summary>
		/// Gets the value assigned to this track-bar control.
		/// </summary>
		public override string Value
		{
			get
			{
				// The text form of the remote integer. Every read is a fresh remote call, and
				// nothing is cached.
				return this.ValueAsInt.ToString();
			}
		}
		#endregion
		#region Maximum
		/// <summary>
		/// Gets the maximum value for track-bar control.
		/// </summary>
		[Description("Gets the maximum value for track-bar control.")]
		public Value Maximum
		{
			get
			{
				return mVirtualTrackBar.GetMaximum(ref mObjectId);
			}
		}
		#endregion
		#region Minimum
		/// <summary>
		/// Gets the minimum value for track-bar control.
		/// </summary>
		[Description("Gets the minimum value for track-bar control.")]
		public Value Minimum
		{
			get
			{
				return mVirtualTrackBar.GetMinimum(ref mObjectId);
			}
		}
		#endregion

		#region ValueAsInt
		/// <summary>
		/// Gets or sets the value assigned to this track-bar control.
		/// </summary>
		[Description("Gets or sets the value assigned to this track-bar control.")]
		public Value ValueAsInt
		{
			get
			{
				// Each get and set is one remote round trip. The value is not checked against
				// Minimum or Maximum here.
				return mVirtualTrackBar.GetValue(ref mObjectId);
			}
			set
			{
				mVirtualTrackBar.SetValue(ref mObjectId, value);
			}
		}
		#endregion
		#region ValueChanged
		/// <summary>
		/// Occurs when the Value property is changed.
		/// </summary>
		[Description("Occurs when the Value property is changed.")]
		public event EventHandler ValueChanged
		{
			add
			{
				// The local handler is always stored. The remote callback is attached only on the
				// first add, as tracked by SubscribedEvents, so later adds do not register it
				// twice.
				AddEventHandler( ValueChangedEvent, value );
				if( !SubscribedEvents.Contains( ValueChangedEvent ) ) 
				{
					mVirtualTrackBar.ValueChanged += new VirtualEventDelegate( ValueChangedEventHandler );
					SubscribedEvents.Add(ValueChangedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( ValueChangedEvent, value );
				if( !IsEventHandlerRegister( ValueChangedEvent ) && SubscribedEvents.Contains( ValueChangedEvent ) ) 
				{
					// During container teardown the remote detach is skipped. The key is still
					// dropped, so a later add attaches the remote callback again.
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualTrackBar.ValueChanged -= new VirtualEventDelegate( ValueChangedEventHandler );
					}
					SubscribedEvents.Remove(ValueChangedEvent);
				}
			}
		}

		/// <summary>
		/// Raises the local event and always reports false back through the remote delegate.
		/// </summary>
		private bool ValueChangedEventHandler()
		{
			FireEvent( ValueChangedEvent, EventArgs.Empty );
			return false;
		}
		#endregion

		#region SliderReleased
		/// <summary>
		/// Occurs when slider is released after changing from the existing value.
		/// </summary>
		public event EventHandler SliderReleased
		{
			add
			{
				// This follows the same single remote subscription rule as ValueChanged.
				AddEventHandler( SliderReleasedEvent, value );
				if( !SubscribedEvents.Contains( SliderReleasedEvent ) ) 
				{
					mVirtualTrackBar.SliderReleased += new VirtualEventDelegate( SliderReleasedEventHandler );
					SubscribedEvents.Add(SliderReleasedEvent);
				}
			}
			remove
			{
				RemoveEventHandler( SliderReleasedEvent, value );
				if( !IsEventHandlerRegister( SliderReleasedEvent ) && SubscribedEvents.Contains( SliderReleasedEvent ) ) 
				{
					// The remote detach is skipped during teardown, for the same reason as in
					// ValueChanged.
					if (!mVirtualControlContainer.IsDestroying)
					{
						mVirtualTrackBar.SliderReleased -= new VirtualEventDelegate( SliderReleasedEventHandler );
					}
					SubscribedEvents.Remove(SliderReleasedEvent);
				}
			}
		}

		private bool SliderReleasedEventHandler()
		{
			FireEvent( SliderReleasedEvent, EventArgs.Empty );
			return false;
		}
		#endregion
	}
	#endregion
}
