using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Adapters.RENDABEX.Targets
{
	/// <summary>
	/// Virtual target that represents the RENDABEX MRGrid Windows Control.
	/// </summary>
	[Designer( "RaltaRix.Adapters.RENDABEX.Design.CSGMRGridCtrlDesigner,RaltaRix.Adapters.RENDABEX.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design" )]
	public class CSGMRGridCtrlTarget : VirtualControlContainer, IGridTarget
	{
		/// <summary>
		/// Holds the event keys whose broker subscription is active, so each broker grid event is
		/// hooked at most once no matter how many handlers are added.
		/// </summary>
		readonly List<object> mSubscribedEvents = new List<object>();
		/// <summary>
		/// Passed by ref on every broker call; Replace rebuilds it together with mUri so both
		/// always name the same object.
		/// </summary>
		protected ObjectUri mObjectId;

		protected List<ITarget> mTargets = new List<ITarget>();

		private IVirtualGrid mVirtualGrid;

		/// <summary>
		/// Must run before any other member, because every grid property and method goes through
		/// mVirtualGrid and would otherwise hit a null reference.
		/// </summary>
		[MemberVisibility( MemberVisibilityLevel.Framework )]
		public void InitializeVirtual()
		{
			mObjectId = new ObjectUri( mUri.ObjectId );
			// Throws rather than leaving a null proxy, so a broker without IVirtualGrid fails here
			// instead of on the first grid access.
			mVirtualGrid = Torrovio.Remoting.RaltaRixIPCProxy.CreateProxy<IVirtualGrid>( mUri, mContainerHelper.InvokeManager, true, false );

			if ( mVirtualGrid == null )
				throw new Exception( "Virtual grid interface not implemented by broker" );
		}

		#region CSGMRGridCtrlTarget Members

		/// <summary>
		/// Gets the count of columns in the grid.
		/// </summary>
		[Description( "Gets the count of columns in the grid." )]
		public int ColumnCount
		{
			get { return mVirtualGrid.GetColumnCount( ref mObjectId ); }
		}

		/// <summary>
		/// Gets the count of rows in the grid.
		/// </summary>
		[Description( "Gets the count of rows in the grid." )]
		public int RowCount
		{
			get { return mVirtualGrid.GetRowCount( ref mObjectId ); }
		}

		/// <summary>
		/// Performs a click on the cell in the specified row and column.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="column">Zero-based index of the column.</param>
		public void ClickCell( int row, int column )
		{
			mVirtualGrid.ClickCell( ref mObjectId, row, column );
		}

		/// <summary>
		/// Performs a double-click on the cell in the specified row and column.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="column">Zero-based index of the column.</param>
		public void DoubleClickCell( int row, int column )
		{
			mVirtualGrid.DoubleClickCell( ref mObjectId, row, column );
		}

		/// <summary>
		/// Ensures the specified cell is visible in the control. If necessary the
		/// control will scroll in order to make the specified row and column visible.
		/// </summary>
		/// <param name="row">Zero-based index of the row to navigate to.</param>
		/// <param name="column">Zero-based index of the column to navigate to.</param>
		public void EnsureVisible( int row, int column )
		{
			mVirtualGrid.EnsureVisible( ref mObjectId, row, column );
		}

		/// <summary>
		/// Retrieves the text of the cell in the specified row and column.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="column">Zero-based index of the column.</param>
		/// <returns>The text of the specified cell.</returns>
		public string GetCellValue( int row, int column )
		{
			return mVirtualGrid.GetCellValue( ref mObjectId, row, column );
		}

		/// <summary>
		/// Retrieves the index of the column with the given header text.
		/// </summary>
		/// <param name="header">Header of the column to get index for.</param>
		/// <returns>Zero-based index of the column with given header text.</returns>
		public int GetColumnIndexByHeader( string header )
		{
			return mVirtualGrid.GetColumnIndexByHeader( ref mObjectId, header );
		}

		/// <summary>
		/// Retrieves the header text of the specified column.
		/// </summary>
		/// <param name="column">Zero-based index of the column.</param>
		/// <returns>The header text of the specified column.</returns>
		public string GetColumnHeader( int column )
		{
			return mVirtualGrid.GetColumnHeader( ref mObjectId, column );
		}

		/// <summary>
		/// Selects the cell in the specified row and column.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="column">Zero-based index of the column.</param>
		public void SelectCell( int row, int column )
		{
			mVirtualGrid.SelectCell( ref mObjectId, row, column );
		}

		/// <summary>
		/// Selects or deselects the specified row.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="value"><b>true</b> to select; <b>false</b> to deselect.</param>
		public void SelectRow( int row, bool value )
		{
			mVirtualGrid.SelectRow( ref mObjectId, row, value );
		}

		/// <summary>
		/// Selects or deselects the specified column.
		/// </summary>
		/// <param name="column">Zero-based index of the column.</param>
		/// <param name="value"><b>true</b> to select; <b>false</b> to deselect.</param>
		public void SelectColumn( int column, bool value )
		{
			mVirtualGrid.SelectColumn( ref mObjectId, column, value );
		}

		/// <summary>
		/// Gets the column index that the currently selected cell is in.
		/// </summary>
		[Description( "Gets the column index that the currently selected cell is in." )]
		public int SelectedColumn
		{
			get { return mVirtualGrid.GetSelectedColumn( ref mObjectId ); }
		}

		/// <summary>
		/// Gets the row index that the currently selected cell is in.
		/// </summary>
		[Description( "Gets the row index that the currently selected cell is in." )]
		public int SelectedRow
		{
			get { return mVirtualGrid.GetSelectedRow( ref mObjectId ); }
		}

		/// <summary>
		/// Sets the value of the cell in teh specified row and column.
		/// </summary>
		/// <param name="row">Zero-based index of the row.</param>
		/// <param name="column">Zero-based index of the column.</param>
		/// <param name="value">Value to set to the cell.</param>
		public void SetCellValue( int row, int column, string value )
		{
			mVirtualGrid.SetCellValue( ref mObjectId, row, column, value );
		}
		#endregion

		#region Event Exposers

		/// <summary>
		/// Occurs when a cell in the grid is clicked.
		/// </summary>
		[Description( "Occurs when a cell in the grid is clicked." )]
		public event GridTargetEventHandler GridCellClicked
		{
			add
			{
				// The local handler is recorded before the broker hook, so a click raised right
				// after subscription already finds a subscriber.
				AddEventHandler( GridCellClickedEvent, value );

				// The broker is hooked only for the first subscriber; later handlers share the
				// same broker subscription.
				if ( !SubscribedEvents.Contains( GridCellClickedEvent ) )
				{
					mVirtualGrid.GridCellClicked += GridCellClickedEventHandler;
					SubscribedEvents.Add( GridCellClickedEvent );
				}
			}
			remove
			{
				RemoveEventHandler( GridCellClickedEvent, value );

				if ( SubscribedEvents.Contains( GridCellClickedEvent ) && Events[ GridCellClickedEvent ] == null )
				{
					mVirtualGrid.GridCellClicked -= GridCellClickedEventHandler;
					SubscribedEvents.Remove( GridCellClickedEvent );
				}
			}
		}

		/// <summary>
		/// Occurs when a cell in the grid is double-clicked.
		/// </summary>
		[Description( "Occurs when a cell in the grid is double-clicked." )]
		public event GridTargetEventHandler GridCellDoubleClicked
		{
			add
			{
				// Same pattern as GridCellClicked: one broker hook shared by all local handlers of
				// this event.
				AddEventHandler( GridCellDoubleClickedEvent, value );

				if ( !SubscribedEvents.Contains( GridCellDoubleClickedEvent ) )
				{
					mVirtualGrid.GridCellDoubleClicked += GridCellDoubleClickedEventHandler;
					SubscribedEvents.Add( GridCellDoubleClickedEvent );
				}
			}
			remove
			{
				RemoveEventHandler( GridCellDoubleClickedEvent, value );

				if ( SubscribedEvents.Contains( GridCellDoubleClickedEvent ) && Events[ GridCellDoubleClickedEvent ] == null )
				{
					mVirtualGrid.GridCellDoubleClicked -= GridCellDoubleClickedEventHandler;
					SubscribedEvents.Remove( GridCellDoubleClickedEvent );
				}
			}
		}

		/// <summary>
		/// Occurs when a cell in the grid is selected.
		/// </summary>
		[Description( "Occurs when a cell in the grid is selected." )]
		public event GridTargetEventHandler GridCellSelected
		{
			add
			{
				// Same pattern as GridCellClicked: one broker hook shared by all local handlers of
				// this event.
				AddEventHandler( GridCellSelectedEvent, value );

				if ( !SubscribedEvents.Contains( GridCellSelectedEvent ) )
				{
					mVirtualGrid.GridCellSelected += GridCellSelectedEventHandler;
					SubscribedEvents.Add( GridCellSelectedEvent );
				}
			}
			remove
			{
				RemoveEventHandler( GridCellSelectedEvent, value );

				if ( SubscribedEvents.Contains( GridCellSelectedEvent ) && Events[ GridCellSelectedEvent ] == null )
				{
					mVirtualGrid.GridCellSelected -= GridCellSelectedEventHandler;
					SubscribedEvents.Remove( GridCellSelectedEvent );
				}
			}
		}

		#endregion Event Exposers

		#region Raw Event Handlers

		/// <summary>
		/// These objects are compared by reference, so each one is a key distinct from every other,
		/// shared by all instances and used both for FireEvent and for SubscribedEvents.
		/// </summary>
		protected static readonly object GridCellClickedEvent = new object();
		protected static readonly object GridCellDoubleClickedEvent = new object();
		protected static readonly object GridCellSelectedEvent = new object();

		#endregion
		#region Raised Event Handlers

		/// <summary>
		/// Virtual so a subclass can change how broker cell clicks are raised. The row and column
		/// from the broker are passed through unchanged, and it returns false.
		/// </summary>
		protected virtual bool GridCellClickedEventHandler( int row, int column )
		{
			FireEvent( GridCellClickedEvent, new GridEventArgs( row, column ) );
			return false;
		}

		protected virtual bool GridCellDoubleClickedEventHandler( int row, int column )
		{
			FireEvent( GridCellDoubleClickedEvent, new GridEventArgs( row, column ) );
			return false;
		}

		protected virtual bool GridCellSelectedEventHandler( int row, int column )
		{
			FireEvent( GridCellSelectedEvent, new GridEventArgs( row, column ) );
			return false;
		}
		#endregion Raised Event Handlers
		#region ITarget Present Members

		[Description( "Gets the name of the control that is assigned in its application." )]
		[DisplayName( "(NativeControlName)" )]
		[ReadOnly( true )]
		public string NativeControlName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mVirtualGrid.GetName( ref mObjectId ); }
		}

		[Description( "Gets the ID of the control that is assigned in its application." )]
		[DisplayName( "(ID)" )]
		[ReadOnly( true )]
		public string ID
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mVirtualGrid.GetId( ref mObjectId ); }
		}

		[Description( "Gets the virtual class name of the control." )]
		[ReadOnly( true )]
		public string VirtualClassName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mVirtualGrid.GetVirtualClassName( ref mObjectId ); }
		}

		/// <summary>
		/// Gets a name that is a useful description of this object.
		/// </summary>
		[Browsable( true )]
		public override string Name
		{
			// The display name comes from the broker, so reading it makes a remote call and needs
			// an initialized proxy.
			get
			{
				return NativeControlName;
			}
		}

		/// <summary>
		/// Gets the fully qualified name of the type for this instance. (inherited from <see cref="ITarget"/>)
		/// </summary>
		public override string NativeTypeName
		{
			get
			{
				return VirtualClassName;
			}
		}

		/// <summary>
		/// Gets a string representing an identification blob for this instance.
		/// </summary>
		public override string ObjectId
		{
			get
			{
				// Derived from the full URI, so two targets with the same URI report the same
				// ObjectId.
				return Uri.ToString();
			}
		}

		/// <summary>
		/// Attaches to the specified <see cref="Control"/> control.
		/// </summary>
		/// <param name="control">Control to attach to.</param>
		public override void Attach( IControl control )
		{
			// The broker attaches first. If it throws, base.Attach is never reached and this
			// target stays unattached locally.
			mVirtualGrid.Attach( ref mObjectId );
			base.Attach( control );
		}

		/// <summary>
		/// Detaches target control.
		/// </summary>
		public override void Detach()
		{
			// Failures are published instead of rethrown, so Detach never throws. If the broker
			// call fails, base.Detach is skipped.
			try
			{
				mVirtualGrid.Detach( ref mObjectId );
				base.Detach();
			}
			catch( Exception e )
			{
				Diagnostic.PublishException( e );
			}
		}

		/// <summary>
		/// Method called as a result of the match to idle event shared by all objects. Will
		/// in the event the target <see cref="Window.MatchOnIdle"/> is true match all controls in this
		/// objects <see cref="Window.ControlSet"/> control set collection (or <see cref="Application.Windows"/>
		/// control set collections if this is a process target).
		/// </summary>
		protected void OnMatchRequest( object sender, EventArgs e )
		{
			try
			{
				// Holds SyncRoot while it checks state and matches, so the disposed, visible and
				// parent state cannot change partway through.
				lock ( SyncRoot )
				{
					if ( !IsDisposed && MatchOnIdle && Visible )
					{
						ControlList target_controls = null;

						// The parent's controls are preferred; the process controls are searched
						// only when the parent is missing or unattached.
						if ( Parent != null && Parent.IsAttached )
							target_controls = Parent.Control.Controls;
						else if ( Process.IsAttached )
							target_controls = Process.Control.Controls;

						if ( target_controls != null )
							MatchingService.MatchTarget( this, target_controls );
					}
				}
			}
			finally
			{
				// MatchOnIdle is cleared only after a successful attach, so a target that did not
				// match is tried again on the next idle request. It runs in finally, so the flag
				// is cleared even if matching throws once attachment happened.
				if ( IsAttached )
				{
					MatchOnIdle = false;
				}
			}
		}

		#endregion ITarget Present Members

		#region Utility Methods

		/// <summary>
		/// Performs rudimentary event tracing.
		/// </summary>
		/// <param name="eventName">The name of the processing event.</param>
		[System.Diagnostics.Conditional( "DEBUG" )]
		protected void LogEvent( string eventName )
		{
		}

		/// <summary>
		/// Performs rudimentary event tracing.
		/// </summary>
		/// <param name="eventName">The name of the processing event.</param>
		/// <param name="details">An array of event details.</param>
		[System.Diagnostics.Conditional( "DEBUG" )]
		protected void LogEvent( string eventName, object[] details )
		{
			string event_control = string.Empty;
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

		#region Raw Event Handlers

		private bool ClickEventHandler()
		{
			FireEvent( Window.ClickEvent, EventArgs.Empty );
			return false;
		}

		private bool ClickingEventHandler()
		{
			// Subscribers may set Cancel; the return value hands their decision back to the
			// caller. The non-cancelable handlers always return false.
			var e = new CancelEventArgs();
			FireEvent( Window.ClickingEvent, e );
			return e.Cancel;
		}

		private bool RightClickEventHandler()
		{
			FireEvent( Window.RightClickEvent, EventArgs.Empty );
			return false;
		}

		private bool RightClickingEventHandler()
		{
			var e = new CancelEventArgs();
			FireEvent( Window.RightClickingEvent, e );
			return e.Cancel;
		}

		private bool DoubleClickEventHandler()
		{
			FireEvent( Window.DoubleClickEvent, EventArgs.Empty );
			return false;
		}

		private bool DoubleClickingEventHandler()
		{
			var e = new CancelEventArgs();
			FireEvent( Window.DoubleClickingEvent, e );
			return e.Cancel;
		}

		private bool EnabledChangedEventHandler()
		{
			FireEvent( Window.EnabledChangedEvent, EventArgs.Empty );
			return false;
		}

		private bool GotFocusEventHandler()
		{
			FireEvent( Window.GotFocusEvent, EventArgs.Empty );
			return false;
		}

		private bool LostFocusEventHandler()
		{
			FireEvent( Window.LostFocusEvent, EventArgs.Empty );
			return false;
		}

		private bool TextChangedEventHandler()
		{
			FireEvent( Window.TextChangedEvent, EventArgs.Empty );
			return false;
		}

		private bool VisibleChangedEventHandler()
		{
			FireEvent( Window.VisibleChangedEvent, EventArgs.Empty );
			return false;
		}

		private bool HiddenEventHandler()
		{
			FireEvent( Window.HiddenEvent, EventArgs.Empty );
			return false;
		}

		private bool ShownEventHandler()
		{
			FireEvent( Window.ShownEvent, EventArgs.Empty );
			return false;
		}

		/// <summary>
		/// The text is wrapped in CutCopyPasteEventArgs and passed through unchanged.
		/// </summary>
		private bool CutEventHandler( string text )
		{
			FireEvent( Window.CutEvent, new CutCopyPasteEventArgs( text ) );
			return false;
		}

		private bool CopyEventHandler( string text )
		{
			FireEvent( Window.CopyEvent, new CutCopyPasteEventArgs( text ) );
			return false;
		}

		private bool PasteEventHandler( string text )
		{
			FireEvent( Window.PasteEvent, new CutCopyPasteEventArgs( text ) );
			return false;
		}
		#endregion Raw Event Handlers

		#region Methods

		/// <summary>
		/// Replaces the URI associated with this instance with the given identifier.
		/// </summary>
		/// <param name="newUri">In-value identifier URI.</param>
		/// <remarks>This function is intended for internal use only.</remarks>
		public virtual void Replace( Torrovio.Remoting.IpcUri newUri )
		{
			// Both fields are replaced together; if only mUri changed, broker calls would still
			// use the old object id.
			mUri = newUri;
			mObjectId = new ObjectUri( newUri.ObjectId );
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets a collection of child targets in this target.
		/// </summary>
		[Description( "Gets a list of targets contained by this target." )]
		[ReadOnly( true )]
		public List<ITarget> Targets
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return mTargets; }
			[System.Diagnostics.DebuggerStepThrough]
			set { mTargets = value; }
		}

		/// <summary>
		/// Identifier that uniquely identifies this control.
		/// </summary>
		[Description( "Identifier that uniquely identifies this control." )]
		public override Torrovio.Remoting.IpcUri Uri
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return mUri;
			}
		}

		/// <summary>
		/// Provides access to this instances parent (<see cref="ITarget"/> object. (inherited from <see cref="ITargetBase"/>)
		/// </summary>
		public override ITarget ParentTarget
		{
			get { return Parent; }
		}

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

		/// <summary>
		/// Provides access to an abbreviated string identifying this instance as well as
		/// it's short identification information.
		/// </summary>
		/// <returns>A string containing identifying information for this instance.</returns>
		/// <seealso cref="ITargetBase.ToString"/>
		public override string ToString()
		{
			// Formatted as type name plus URI, for example "CSGMRGridCtrlTarget[<uri>]".
			return string.Format( "{0}[{1}]", GetType().Name, mUri );
		}

		#endregion Properties
	}
}
