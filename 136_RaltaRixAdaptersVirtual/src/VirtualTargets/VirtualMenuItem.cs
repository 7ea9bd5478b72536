/*
 * Represents one remote menu item as a target. Property reads, Enabled writes and commands go to
 * the IVirtualMenuItem interface with this object's id, and the remote Click, Clicking,
 * EnabledChanged, CheckedChanged and CheckStateChanged notifications are raised again as local
 * events. Each remote subscription is made once and dropped when the last local handler goes.
 * Child items come from the child targets and are flattened depth first by AllItems, which
 * VirtualMenuBar uses for nested lookups. Index gives the item's position among its parent's
 * items, and FindMatchingControl finds the MatchControl under the parent's control that accepts
 * this item.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Remoting;
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

using System.Collections; 
using System.Data.Common;
using RaltaRix.Extensions;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Summary description for VirtualMenuItem.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.MenuStrip))]
	[TargetDescription(0, "Text")]
	[TargetDescription(1, "MenuItemId")]
	[TargetDescription(2, "Index")]
	[ToolboxItem(false)]
	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualMenuItemDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualMenuItem : VirtualObject, IVirtualMenuItemTarget
	{
		private IVirtualMenuItem mVirtualMenuItem;

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// Uses the first IVirtualMenuItem in the array; initialization throws if there is
			// none.
			mVirtualMenuItem = GetIVirtualMenuItem(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}

		/// <summary>
		/// Overrides without calling the base and hooks nothing, so remote events are subscribed
		/// only by the event accessors below.
		/// </summary>
		public override void SubscribeToEvents()
		{
		}

		private static IVirtualMenuItem GetIVirtualMenuItem(object[] virtualControls)
		{
			// Returns on the first match, so if the array holds several menu item interfaces the
			// later ones are ignored.
			foreach (object xfaceObject in virtualControls)
			{
				if (xfaceObject is IVirtualMenuItem)
				{
					return xfaceObject as IVirtualMenuItem;
				}
			}

			throw new Exception("Virtual Menu Item Not Found");
		}

		#region Properties

		/// <summary>
		/// Gets or sets the text for this control.
		/// </summary>
		[ReadOnly(true), Description("Gets or sets the text for this control.")]
		public override string Text 
		{
			// Every read is a remote call. The setter ignores its value, so the text can't be
			// changed through this target.
			get{ return mVirtualMenuItem.GetText(ref mObjectId);}
			set{ }
		}

		/// <summary>
		/// Gets the virtual class name of the control.
		/// </summary>
		[ReadOnly(true), Description("Gets the virtual class name of the control.")]
		public override string VirtualClassName
		{
			get{ return mVirtualMenuItem.GetVirtualClassName(ref mObjectId); }
		}

		public override GenericEventsSupport GenericEventsSupport
		{
			get{ return GetGenericEventsSupport(mVirtualMenuItem);}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the control can respond to user interaction.
		/// </summary>
		[Description("Gets or sets a value indicating whether the control can respond to user interaction.")]
		public bool Enabled 
		{
			// Both get and set go to the remote side on every access.
			get{ return mVirtualMenuItem.GetEnabled(ref mObjectId); }
			set{ mVirtualMenuItem.SetEnabled(ref mObjectId, value); }
		}

		#endregion

		#region Methods

		public void Hide()
		{
			mVirtualMenuItem.Hide(ref mObjectId);
		}
		public void Show()
		{
			mVirtualMenuItem.Show(ref mObjectId);
		}

		public virtual void PerformClick()
		{
			mVirtualMenuItem.PerformClick(ref mObjectId);	
		}

		public string GetFileReferences()
		{
			return mVirtualMenuItem.GetFileReferences(ref mObjectId);
		}

		#endregion

		/// <summary>
		/// Collection of immediate child VirtualMenuItem objects.
		/// </summary>
		public IVirtualMenuItemTarget[] Items
		{
			get
			{
				List<IVirtualMenuItemTarget> items = new List<IVirtualMenuItemTarget>();

				// Unlike VirtualMenuBar.Items this does not call DiscoverTargets, so it returns
				// only the child targets already known.
				foreach (ITarget target in GetTargets())
				{
					if (target is IVirtualMenuItemTarget)
					{
						items.Add(target as IVirtualMenuItemTarget);
					}
				}

				return items.ToArray();
			}
		}

		/// <summary>
		/// Collection of all child VirtualMenuItem objects (children, grandchildren, etc.).
		/// </summary>
		/// <value></value>
		public IVirtualMenuItemTarget[] AllItems
		{
			get
			{
				ArrayList allItems = new ArrayList();

				// Same depth-first order as in VirtualMenuBar. Each item is cast to
				// VirtualMenuItem, so an item target of another class throws InvalidCastException.
				foreach (VirtualMenuItem child in Items)
				{
					allItems.Add(child);
					allItems.AddRange(child.AllItems);
				}

				return allItems.ToArray(typeof(IVirtualMenuItemTarget)) as IVirtualMenuItemTarget[];
			}
		}

		public bool Checked
		{
			get	{ return mVirtualMenuItem.GetChecked(ref mObjectId);}
		}

		public string Path
		{
			get{return mVirtualMenuItem.GetPath(ref mObjectId);}
		}

		public string MenuItemId
		{
			get{return mVirtualMenuItem.GetId(ref mObjectId);}
		}

		public int Index
		{
			get
			{
				// Returns -1 when there is no parent, when the parent is neither a menu item nor a
				// VirtualMenuBar, or when this item is not in the parent's Items. Items are
				// compared by reference, so for parent items X, this, Y the index is 1.
				if (Parent != null)
				{
					int i = -1;
					if (Parent is IVirtualMenuItemTarget)
					{
						foreach (IVirtualMenuItemTarget target in ((IVirtualMenuItemTarget)Parent).Items)
						{
							i++;
							if (target == this)
							{
								return i;
							}
						}
					}
					else if (Parent is VirtualMenuBar)
					{
						// Going through VirtualMenuBar.Items rediscovers the bar's children before
						// the search.
						foreach (IVirtualMenuItemTarget target in ((VirtualMenuBar)Parent).Items)
						{
							i++;
							if (target == this)
							{
								return i;
							}
						}
					}
				}
				return -1;
			}
		}

		public IControl FindMatchingControl()
		{
			IControl matchControl = null;
			// Returns null without searching when the parent or the parent's control is missing.
			if (Parent == null || Parent.Control == null)
			{
				return matchControl;
			}
			// The first MatchControl whose IsMatch accepts this item wins; null if none does.
			foreach (IControl child in Parent.Control.Controls)
			{
				if (child is MatchControl && (child as MatchControl).IsMatch(this))
				{
					matchControl = child as MatchControl;
					break;
				}
			}

			return matchControl;
		}

		#region Events

		/// <summary>
		/// Static identity keys shared by all instances for AddEventHandler and FireEvent.
		/// </summary>
		protected static readonly object ClickEvent = new object();
		protected static readonly object ClickingEvent = new object();

		protected static readonly object CheckedChangedEvent = new object();
		protected static readonly object CheckStateChangedEvent = new object();
		protected static readonly object EnabledChangedEvent = new object();

		public virtual event EventHandler Click
		{
			add
			{
				AddEventHandler(ClickEvent, value);

				// The remote event is hooked only on the first local add, and SubscribedEvents
				// records that the hook exists.
				if (!SubscribedEvents.Contains(ClickEvent))
				{
					mVirtualMenuItem.Click += new VirtualEventDelegate(ClickEventHandler);
					SubscribedEvents.Add(ClickEvent);
				}
			}

			remove
			{
				RemoveEventHandler(ClickEvent, value);

				// The remote hook is removed once no local handler is left. It is skipped while
				// the container is being destroyed, but the key is still cleared, so a later add
				// hooks again.
				if (!IsEventHandlerRegister(ClickEvent) && SubscribedEvents.Contains(ClickEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMenuItem.Click -= new VirtualEventDelegate(ClickEventHandler);
					}

					SubscribedEvents.Remove(ClickEvent);
				}
			}
		}
		/// <summary>
		/// Local handlers can cancel the click through CancelEventArgs.Cancel, which
		/// ClickingEventHandler returns to the remote side.
		/// </summary>
		public virtual event CancelEventHandler Clicking
		{
			add
			{
				AddEventHandler(ClickingEvent, value);

				if (!SubscribedEvents.Contains(ClickingEvent))
				{
					mVirtualMenuItem.Clicking += new VirtualEventDelegate(ClickingEventHandler);
					SubscribedEvents.Add(ClickingEvent);
				}
			}

			remove
			{
				RemoveEventHandler(ClickingEvent, value);

				if (!IsEventHandlerRegister(ClickingEvent) && SubscribedEvents.Contains(ClickingEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMenuItem.Clicking -= new VirtualEventDelegate(ClickingEventHandler);
					}

					SubscribedEvents.Remove(ClickingEvent);
				}
			}
		}

		public virtual event EventHandler EnabledChanged
		{
			add
			{
				AddEventHandler(EnabledChangedEvent, value);

				if (!SubscribedEvents.Contains(EnabledChangedEvent))
				{
					mVirtualMenuItem.EnabledChanged += new VirtualEventDelegate(EnabledChangedEventHandler);
					SubscribedEvents.Add(EnabledChangedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(EnabledChangedEvent, value);

				if (!IsEventHandlerRegister(EnabledChangedEvent) && SubscribedEvents.Contains(EnabledChangedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMenuItem.EnabledChanged -= new VirtualEventDelegate(EnabledChangedEventHandler);
					}

					SubscribedEvents.Remove(EnabledChangedEvent);
				}
			}
		}
		
		/// <summary>
		/// Occurs when the Check property is changed.
		/// </summary>
		[Description("Occurs when the Check property is changed.")]
		public event EventHandler CheckedChanged
		{
			add
			{
				AddEventHandler(CheckedChangedEvent, value);

				if (!SubscribedEvents.Contains(CheckedChangedEvent))
				{
					mVirtualMenuItem.CheckedChanged += new VirtualEventDelegate(CheckedChangedEventHandler);
					SubscribedEvents.Add(CheckedChangedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(CheckedChangedEvent, value);

				if (!IsEventHandlerRegister(CheckedChangedEvent) && SubscribedEvents.Contains(CheckedChangedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMenuItem.CheckedChanged -= new VirtualEventDelegate(CheckedChangedEventHandler);
					}

					SubscribedEvents.Remove(CheckedChangedEvent);
				}
			}
		}

		/// <summary>
		/// Occurs when the CheckState property is changed.
		/// </summary>
		[Description("Occurs when the CheckState property is changed.")]
		public event EventHandler CheckStateChanged
		{
			add
			{
				AddEventHandler(CheckStateChangedEvent, value);

				if (!SubscribedEvents.Contains(CheckStateChangedEvent))
				{
					mVirtualMenuItem.CheckStateChanged += new VirtualEventDelegate(CheckStateChangedEventHandler);
					SubscribedEvents.Add(CheckStateChangedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(CheckStateChangedEvent, value);

				if (!IsEventHandlerRegister(CheckStateChangedEvent) && SubscribedEvents.Contains(CheckStateChangedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMenuItem.CheckStateChanged -= new VirtualEventDelegate(CheckStateChangedEventHandler);
					}

					SubscribedEvents.Remove(CheckStateChangedEvent);
				}
			}
		}

		/// <summary>
		/// Returns false; only Clicking passes a cancel value back.
		/// </summary>
		private bool ClickEventHandler()
		{
			FireEvent(ClickEvent, EventArgs.Empty);
			return false;
		}

		private bool ClickingEventHandler()
		{
			// A fresh CancelEventArgs starts with Cancel false, so the click goes ahead unless a
			// handler sets it.
			CancelEventArgs args = new CancelEventArgs();
			FireEvent(ClickingEvent, args);
			return args.Cancel;
		}

		private bool EnabledChangedEventHandler()
		{
			FireEvent(EnabledChangedEvent, EventArgs.Empty);
			return false;
		}
		
		private bool CheckedChangedEventHandler()
		{
			FireEvent(CheckedChangedEvent, EventArgs.Empty);
			return false;
		}

		private bool CheckStateChangedEventHandler()
		{
			FireEvent(CheckStateChangedEvent, EventArgs.Empty);
			return false;
		}

		#endregion
	}
}
