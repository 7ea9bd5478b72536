/*
 * Represents a rectangle inside a Control as its own target, so parts of a control such as
 * calendar days can be clicked, read and observed. A Control creates and initializes each region
 * in GetTargets. It also forwards mouse down and up events to the region found by hit-testing. The
 * region converts the point to its own coordinates and raises click and mouse events through
 * handlers keyed in Events. Reading text and performing clicks go back through the parent Control,
 * which captures GDI text inside the rectangle and clicks at computed client points.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows; 

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// Target for sub-regions of controls such as the days in a calendar.
	/// </summary>
	[Designer("RaltaRix.Adapters.Windows.Design.ControlRegionDesigner, RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class ControlRegion : Target
	{
		#region Declarations
		private Control mControl;
		private Rectangle mRectangle;
		private bool mUseDirectText;

		/// <summary>
		/// Only KEYSTATUS_DOWN_TOGGLED is used, and it is passed to the parent's PerformClick.
		/// </summary>
		private const int KEYSTATUS_DOWN_TOGGLED = -128;
		private const int KEYSTATUS_DOWN_NOT_TOGGLED = -127;
		private const int KEYSTATUS_UP_TOGGLED = 1;
		private const int KEYSTATUS_UP_NOT_TOGGLED = 0;
		#endregion //Declarations

		#region Nested Constants
		/// <summary>
		/// Each event has its own key object in Events. The Clicking variants are raised first and
		/// can cancel the matching click.
		/// </summary>
		protected static readonly object ClickEvent = new object();
		protected static readonly object ClickingEvent = new object();

		protected static readonly object DoubleClickEvent = new object();
		protected static readonly object DoubleClickingEvent = new object();

		protected static readonly object RightClickEvent = new object();
		protected static readonly object RightClickingEvent = new object();

		protected static readonly object MouseDownEvent = new object();
		protected static readonly object MouseUpEvent = new object();
		#endregion //Nested Constants

		#region Events
		/// <summary>
		/// Event fired when Perform Click is executed
		/// </summary>
		public event EventHandler Click
		{
			add{this.Events.AddHandler(ClickEvent, value);}
			remove{this.Events.RemoveHandler(ClickEvent, value);}
		}

		/// <summary>
		/// Event fired when Perform Click is executed
		/// </summary>
		public event CancelEventHandler Clicking
		{
			add{this.Events.AddHandler(ClickingEvent, value);}
			remove{this.Events.RemoveHandler(ClickingEvent, value);}
		}

		public event EventHandler DoubleClick
		{
			add{this.Events.AddHandler(DoubleClickEvent, value);}
			remove{this.Events.RemoveHandler(DoubleClickEvent, value);}
		}

		public event CancelEventHandler DoubleClicking
		{
			add{this.Events.AddHandler(DoubleClickingEvent, value);}
			remove{this.Events.RemoveHandler(DoubleClickingEvent, value);}
		}

		public event EventHandler RightClick
		{
			add{this.Events.AddHandler(RightClickEvent, value);}
			remove{this.Events.RemoveHandler(RightClickEvent, value);}
		}

		public event CancelEventHandler RightClicking
		{
			add{this.Events.AddHandler(RightClickingEvent, value);}
			remove{this.Events.RemoveHandler(RightClickingEvent, value);}
		}

		public event MouseEventHandler MouseDown
		{
			add{this.Events.AddHandler(MouseDownEvent, value);}
			remove{this.Events.RemoveHandler(MouseDownEvent, value);}
		}

		public event MouseEventHandler MouseUp
		{
			add{this.Events.AddHandler(MouseUpEvent, value);}
			remove{this.Events.RemoveHandler(MouseUpEvent, value);}
		}
		#endregion //Events

		#region Construction
		/// <summary>
		/// Initializes a new <see cref="ControlRegion"/> with the specified <see cref="Control"/>.
		/// </summary>
		public virtual void Initialize(Control control, Rectangle rect)
		{
			// Initialize must run before anything that uses the parent or the rectangle;
			// Control.GetTargets calls it right after creating the target.
			mControl = control;
			mRectangle = rect;
		}
		#endregion //Construction

		#region Properties
		/// <summary>
		/// Region Rectangle
		/// </summary>
		public Rectangle Rectangle {get{return mRectangle;}}

		/// <summary>
		/// Region RECTANGLE in Client Co-ordinates
		/// </summary>
		public Rectangle ClientRectangle 
		{
			// The stored rectangle is treated as relative to the parent's screen rectangle.
			// Offsetting gives screen coordinates, and MapWindowPoints from the desktop turns them
			// into the parent's client coordinates. Example: Rectangle (10,20,30,15), with the
			// parent's ScreenRectangle at (100,200) and its client origin at screen (104,226),
			// gives (110,220), which maps to (6,-6) with the size unchanged. The value is
			// recomputed on every read, so it follows the parent when it moves.
			get 
			{
				// Start with region rect
				Rectangle rect = this.Rectangle;

				// Convert to parent's screen region
				rect.Offset(Parent.ScreenRectangle.Location);

				// Convert again for parent's handle
				Point pt = rect.Location;
				User.MapWindowPoints(IntPtr.Zero, Parent.Handle, ref pt, 1);
				rect.Location = pt;

				return rect;
			}
		}

		/// <summary>
		/// Gets the text associated with this control.
		/// </summary>
		public override string Text
		{
			get
			{
				// Every read captures text afresh through the parent, limited to the stored
				// rectangle and using the capture mode chosen by UseDirectText. Assignments are
				// ignored.
				return mControl.CaptureGdiText(Rectangle, mUseDirectText);
			}
			set{}
		}

		/// <summary>
		/// Target for the parent <see cref="Control"/>.
		/// </summary>
		public Control Parent {get{return mControl;}}

		/// <summary>
		/// Gets the parent of this target
		/// </summary>
		public override ITarget ParentTarget
		{
			[System.Diagnostics.DebuggerStepThrough]
			get{return Parent;}
		}

        public bool UseDirectText
        {
            get { return mUseDirectText; }
            set { mUseDirectText = value; }
        }

		#endregion

		#region Methods
		/// <summary>
		/// OnClicking - Event that occurs when a user selects a point on a control
		/// </summary>
		protected virtual void OnClicking(CancelEventArgs args)
		{
			FireEvent(ClickingEvent, args);
		}

		/// <summary>
		/// OnClick - Event that occurs when a user selects a point on a control
		/// </summary>
		protected virtual void OnClick(EventArgs args)
		{
			FireEvent(ClickEvent, args);
		}

		/// <summary>
		/// OnClicking - Event that fires for the Double Click passed
		/// </summary>
		protected virtual void OnDoubleClicking(CancelEventArgs args)
		{
			FireEvent(DoubleClickingEvent, args);
		}

		/// <summary>
		/// OnClick - Event that fires for the Double Click passed
		/// </summary>
		protected virtual void OnDoubleClick(EventArgs args)
		{
			FireEvent(DoubleClickEvent, args);
		}

		/// <summary>
		/// OnRightClicking - Event that occurs when a user selects a point on a control
		/// </summary>
		protected virtual void OnRightClicking(CancelEventArgs args)
		{
			FireEvent(RightClickingEvent, args);
		}

		/// <summary>
		/// OnRightClick - Event that occurs when a user selects a point on a control
		/// </summary>
		protected virtual void OnRightClick(EventArgs args)
		{
			FireEvent(RightClickEvent, args);
		}

		/// <summary>
		/// OnMouseDown Fires the MouseDown event in region co-ordinates
		/// </summary>
		public virtual void OnMouseDown(MouseEventArgs args) // Local co-ordinates
		{
			// The point is converted from the parent's client coordinates by subtracting the
			// region's client origin, then MouseDown is raised. Mouse down never raises click
			// events.
			Rectangle rect = this.ClientRectangle;
			MouseEventArgs newargs = new MouseEventArgs(
				args.Button, args.Clicks, 
				args.X - rect.X, args.Y - rect.Y, 
				args.Delta);
			FireEvent(MouseDownEvent, newargs);
			return;
		}

		/// <summary>
		/// OnMouseUp Fires click events and the MouseUp event in region co-ordinates
		/// </summary>
		/// <returns>true if a click was cancelled</returns>
		public virtual bool OnMouseUp(MouseEventArgs args) // Local co-ordinates
		{
			bool result = false;
			CancelEventArgs cea = new CancelEventArgs(false);

			// A left button with Clicks 2 takes the double-click path, and any other left count
			// takes the single-click path. The right button raises clicks only when Clicks is 1,
			// and other buttons raise none. A cancelled Clicking event suppresses its click and
			// makes the result true.
			switch(args.Button)
			{
				case System.Windows.Forms.MouseButtons.Left:
				{
					if (args.Clicks == 2)
					{
						OnDoubleClicking(cea);
						if (!cea.Cancel)
							OnDoubleClick(EventArgs.Empty);
						else
							result = true;
					}
					else
					{
						OnClicking(cea);
						if (!cea.Cancel)
							OnClick(EventArgs.Empty);
						else
							result = true;
					}
					break;
				}
				case System.Windows.Forms.MouseButtons.Right:
				{
					if (args.Clicks == 1)
					{
						OnRightClicking(cea);
						if (!cea.Cancel)
							OnRightClick(EventArgs.Empty);
						else
							result = true;
					}
					break;
				}
				default:
					break;
			}

			// MouseUp is raised in every case, after any click events, with the point shifted into
			// region coordinates. Example: (50,40) with ClientRectangle at (30,25) becomes
			// (20,15).
			Rectangle rect = this.ClientRectangle;
			MouseEventArgs newargs = new MouseEventArgs(
				args.Button, args.Clicks,
				args.X - rect.X, args.Y - rect.Y,
				args.Delta);
			FireEvent(MouseUpEvent, newargs);

			return result;
		}

		public virtual void PerformClick()
		{
			Rectangle rect = ClientRectangle;
			// Clicks the centre of the region: a ClientRectangle of 41 by 21 gives (20,10) by
			// integer division.
			PerformClick(rect.Width/2, rect.Height/2);
		}

		public virtual void PerformClick(int x, int y)
		{
			Rectangle rect = ClientRectangle;
			// x and y are region-relative; adding the client origin converts them to the parent's
			// client coordinates before the parent performs the click.
			Point pt = new Point(rect.X + x, rect.Y + y);
			mControl.PerformClick(pt.X, pt.Y, KEYSTATUS_DOWN_TOGGLED);
		}

		public virtual void PerformDoubleClick()
		{
			Rectangle rect = ClientRectangle;
			PerformDoubleClick(rect.Width/2, rect.Height/2);
		}

		public virtual void PerformDoubleClick(int x, int y)
		{
			Rectangle rect = ClientRectangle;
			// This uses the same region-to-parent conversion as PerformClick, but calls the
			// parent's double click.
			Point pt = new Point(rect.X + x, rect.Y + y);
			mControl.PerformDoubleClick(pt.X, pt.Y);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">True to release managed resources as well.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The Control property inherited from Target, when set, is detached under SyncRoot
				// before base disposal. The finalizer path runs only the base disposal.
				lock (this.SyncRoot)
				{
					if (this.Control != null)
						this.Control.Detach();

					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}

		#endregion //Methods
	}
}
