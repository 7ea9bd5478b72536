using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.RENDABEX.Targets
{
	/// <summary>
	/// Virtual target that represents the RENDABEX ListCtrl control.
	/// </summary>
	[Designer( "RaltaRix.Adapters.RENDABEX.Design.RENDABEXListCtrlDesigner,RaltaRix.Adapters.RENDABEX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
	public class RENDABEXListCtrlTarget : VirtualControlContainer, IListBoxTarget
	{
		/// <summary>
		/// Holds the event keys whose broker subscription is active, so each broker event is hooked
		/// at most once no matter how many handlers are added.
		/// </summary>
		readonly List<object> mSubscribedEvents = new List<object>();
		/// <summary>
		/// Passed by ref on every broker call; it must be rebuilt whenever mUri changes, or calls
		/// keep addressing the old object.
		/// </summary>
		protected ObjectUri mObjectId;

		protected List<ITarget> mTargets = new List<ITarget>();

		private IVirtualListBox mVirtualListBox;

		/// <summary>
		/// Must run before any other member, because every property and method goes through
		/// mVirtualListBox and would otherwise hit a null reference.
		/// </summary>
		[MemberVisibility( MemberVisibilityLevel.Framework )]
		public void InitializeVirtual()
		{
			mObjectId = new ObjectUri( mUri.ObjectId );
			// Throws rather than leaving a null proxy, so a broker without IVirtualListBox fails
			// here instead of on the first member access.
			mVirtualListBox = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualListBox>( mUri, mContainerHelper.InvokeManager, true, false );

			if ( mVirtualListBox == null )
				throw new Exception( "Virtual ListBox interface not implemented by broker" );
		}

		#region RENDABEXListCtrlTarget Members

		public int Count
		{
			get { return mVirtualListBox.GetCount( ref mObjectId ); }
		}

		public bool MultiSelect
		{
			get { return mVirtualListBox.GetMultiSelect( ref mObjectId ); }
		}

		public int[] SelectedIndices
		{
			get => mVirtualListBox.GetSelectedIndices( ref mObjectId );
			// Deselects the selected indices missing from the new array, then selects the new
			// ones; a null array throws.
			set
			{
				foreach ( var i in mVirtualListBox.GetSelectedIndices( ref mObjectId ) )
					if ( Array.IndexOf( value, i ) < 0 ) mVirtualListBox.SetSelected( ref mObjectId, i, false );
				foreach ( var i in value ) mVirtualListBox.SetSelected( ref mObjectId, i, true );
			}
		}

		/// <summary>
		/// Ensures the item at the specified index
		/// is visible in the control. If necessary the
		/// control will scroll in order to make the
		/// specified item visible.
		/// </summary>
		/// <param name="index">The index of the item to make visible.</param>
		public void EnsureVisible( int index )
		{
			mVirtualListBox.EnsureVisible( ref mObjectId, index );
		}

		/// <summary>
		/// Performs a click on the item at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to click.</param>
		public void PerformClick( int index )
		{
			mVirtualListBox.PerformClick( ref mObjectId, index );
		}

		/// <summary>
		/// Performs a double-click on the item at the specified index.
		/// </summary>
		/// <param name="index">The index of the item to double-click.</param>
		public void PerformDoubleClick( int index )
		{
			mVirtualListBox.PerformDoubleClick( ref mObjectId, index );
		}

		/// <summary>
		/// Sets an item at a specified index as selected or clears the selection.
		/// </summary>
		/// <param name="index">The index of the item.</param>
		/// <param name="value"><b>true</b> to select the item; <b>false</b> to clear
		/// the selection.</param>
		public void SetSelected( int index, bool value )
		{
			mVirtualListBox.SetSelected( ref mObjectId, index, value );
		}
		#endregion

		#region IListControlTarget Members
		/// <summary>
		/// The index of the currently selected item in the list control.
		/// </summary>
		public int SelectedIndex
		{
			get { return mVirtualListBox.GetSelectedIndex( ref mObjectId ); }
			set { mVirtualListBox.SetSelectedIndex( ref mObjectId, value ); }
		}

		public string[] GetItems( bool gdi )
		{
			return mVirtualListBox.GetItems( ref mObjectId );
		}
		#endregion

		#region Exposed Events

		/// <summary>
		/// Occurs when the <b>SelectedIndex</b> property is changed.
		/// </summary>
		[Description( "Occurs when the SelectedIndex property is changed." )]
		public event EventHandler SelectedIndexChanged
		{
			add
			{
				// The local handler is recorded first, so a broker event raised right after
				// subscription already has a subscriber to reach.
				AddEventHandler( SelectedIndexChangedEvent, value );

				// The broker is hooked only for the first subscriber, so one broker event fires
				// the local handlers once, not once per handler.
				if ( !SubscribedEvents.Contains( SelectedIndexChangedEvent ) )
				{
					mVirtualListBox.SelectedIndexChanged += SelectedIndexChangedEventHandler;
					SubscribedEvents.Add( SelectedIndexChangedEvent );
				}
			}
			remove
			{
				RemoveEventHandler( SelectedIndexChangedEvent, value );

				if ( SubscribedEvents.Contains( SelectedIndexChangedEvent ) && Events[ SelectedIndexChangedEvent ] == null )
				{
					mVirtualListBox.SelectedIndexChanged -= SelectedIndexChangedEventHandler;
					SubscribedEvents.Remove( SelectedIndexChangedEvent );
				}
			}
		}

		/// <summary>
		/// Occurs when the list control control is updated.
		/// </summary>
		public event EventHandler Updated
		{
			// Kept only in the local event list and never wired to the broker, so nothing in this
			// class raises it.
			add { Events.AddHandler( UpdatedEvent, value ); }
			remove { Events.RemoveHandler( UpdatedEvent, value ); }
		}

		#endregion

		#region Raised Event Handlers

		/// <summary>
		/// Raised from the broker side. It always returns false.
		/// </summary>
		bool SelectedIndexChangedEventHandler()
		{
			FireEvent( SelectedIndexChangedEvent, EventArgs.Empty );
			return false;
		}

		#endregion Raised Event Handlers

		#region Properties

		/// <summary>
		/// Gets the collection of events subscribed to by client applications.
		/// </summary>
		/// <value name="SubscribedEvents">
		/// A <see cref="List&lt;object&gt;"/> containing event keys of the events that have
		/// been subscribed to by the client.
		/// </value>
		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}

		#endregion
		#region Utility Methods

		/// <summary>
		/// Performs rudimentary event tracing.
		/// </summary>
		/// <param name="eventName">The name of the processing event.</param>
		/// <param name="details">An array of event details.</param>
		[System.Diagnostics.Conditional( "DEBUG" )]
		protected void LogEvent( string eventName, object[] details )
		{
		    var event_control = string.Empty;
            string detail_string = string.Empty;

			if ( Control != null )
				event_control = Control.Site.Name;

			if ( details != null && details.Length > 0 )
			{
				detail_string = " (";
				for ( int i = 0; i < details.Length; i++ )
				{
					if ( i > 0 )
						detail_string += ",";
					detail_string += " " + details[ i ];
				}

				detail_string += " )";
			}
		}

		#endregion Utility Methods

		/// <summary>
		/// These objects are compared by reference, so each one is a key distinct from every other,
		/// shared by all instances and used both for the handler list and for SubscribedEvents.
		/// </summary>
		protected static readonly object SelectedIndexChangedEvent = new object();
		protected static readonly object UpdatedEvent = new object();
	}
}
