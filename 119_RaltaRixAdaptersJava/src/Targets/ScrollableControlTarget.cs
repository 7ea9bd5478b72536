/*
 * Exposes a scrollable Java control as a target whose scroll ranges, positions and line scrolling
 * are forwarded to the matching virtual control. Initialize takes the first
 * IVirtualScrollableControl from the supplied controls and throws before base initialization if
 * none is found. Each vertical and horizontal property calls the same remote method, and only the
 * ScrollOrientation argument differs. Every value is read or written remotely at the time of the
 * call, with mObjectId passed by reference.
 */
using System;
using System.Drawing;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;
using System.Drawing.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Java.Targets
{
	[Designer("RaltaRix.Adapters.Java.Design.ScrollableControlDesigner,RaltaRix.Adapters.Java.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmap(typeof(System.Windows.Forms.ScrollableControl))]
	public class ScrollableControlTarget:VirtualControl,RaltaRix.Adapters.Targets.IScrollableControlTarget
	{
		/// <summary>
		/// The remote scrollable control; it is set once in Initialize and used by every member.
		/// </summary>
		protected IVirtualScrollableControl mScrollableControl;

	    public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			foreach(object iv in virtualControls)
			{
				if (iv is IVirtualScrollableControl)
				{
					mScrollableControl = (IVirtualScrollableControl)iv;

					break;
				}
			}

			if (mScrollableControl == null)
			{
				// Thrown before base initialization, so a target without this control is never
				// initialized.
				throw new Exception("Scrollable control not found");
			}

			base.Initialize(uri, virtualControls, container);
		}

		public int VScrollMaximum
		{
			get
			{
				return mScrollableControl.GetScrollMaximum(ref mObjectId,ScrollOrientation.Vertical);
			}
		}

		public int VScrollMinimum
		{
			get
			{
				return mScrollableControl.GetScrollMinimum(ref mObjectId,ScrollOrientation.Vertical);
			}
		}

		public int HScrollMaximum
		{
			get
			{
				return mScrollableControl.GetScrollMaximum(ref mObjectId,ScrollOrientation.Horizontal);
			}
		}

		public int HScrollMinimum
		{
			get
			{
				return mScrollableControl.GetScrollMinimum(ref mObjectId,ScrollOrientation.Horizontal);
			}
		}

		/// <summary>
		/// Get and set both go straight to the remote control. The value is passed through without
		/// checking it against the minimum or maximum.
		/// </summary>
		public int VScrollPosition
		{
			get
			{
				return mScrollableControl.GetScrollPosition(ref mObjectId,ScrollOrientation.Vertical);
			}
			set
			{
				mScrollableControl.SetScrollPosition(ref mObjectId,ScrollOrientation.Vertical,value);
			}
		}

		/// <summary>
		/// The horizontal counterpart of VScrollPosition; it also passes the value through
		/// unchecked.
		/// </summary>
		public int HScrollPosition
		{
			get
			{
				return mScrollableControl.GetScrollPosition(ref mObjectId,ScrollOrientation.Horizontal);
			}
			set
			{
				mScrollableControl.SetScrollPosition(ref mObjectId,ScrollOrientation.Horizontal,value);
			}
		}

		public Rectangle VisiblePanelRectangle
		{
			get
			{
				// The rectangle comes back from the remote control as is.
				return mScrollableControl.GetVisiblePanelRectangle(ref mObjectId);
			}
		}

		public void ScrollDown(int nLines)
		{
			// Scrolls by nLines lines rather than to a position. Position-based scrolling uses the
			// position setters.
			mScrollableControl.ScrollDown(ref mObjectId,nLines);
		}

		public void ScrollLeft(int nLines)
		{
			mScrollableControl.ScrollLeft(ref mObjectId,nLines);
		}

		public void ScrollRight(int nLines)
		{
			mScrollableControl.ScrollRight(ref mObjectId,nLines);
		}

		public void ScrollUp(int nLines)
		{
			mScrollableControl.ScrollUp(ref mObjectId,nLines);
		}
	}
}
