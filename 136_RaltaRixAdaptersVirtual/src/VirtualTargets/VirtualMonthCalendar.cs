/*
 * Represents a remote month calendar as a target. The multi-select flag, the selected date and the
 * selection range are read, and the selected date set, through IVirtualMonthCalendar with this
 * object's id. The remote DateChanged notification is raised again locally with a
 * DateRangeEventArgs built from its start and end dates. Initialize must bind the interface before
 * any of these members are used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Remoting;
using System.Collections.Generic;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

using System.Windows.Forms;

using RaltaRix.Extensions;
using System.Data.Common;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Summary description for VirtualMonthCalendar.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.MonthCalendar))]
	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualMonthCalendarDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualMonthCalendar : VirtualControl , IMonthCalendarTarget
	{
		private IVirtualMonthCalendar mVirtualMonthCalendar;

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The explicit cast throws InvalidCastException if the object found is not an
			// IVirtualMonthCalendar.
			mVirtualMonthCalendar = (IVirtualMonthCalendar)GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}

		#region Properties

		public virtual bool MultiSelect
		{
			get{ return mVirtualMonthCalendar.GetIsMultiSelect(ref mObjectId);}
		}

		public virtual DateTime SelectedDate
		{
			get	{ return mVirtualMonthCalendar.GetSelectedDate(ref mObjectId);}
			// Both get and set make a remote call on every access; nothing is cached.
			set{ mVirtualMonthCalendar.SetSelectedDate(ref mObjectId, value);}
		}

		public DateTime SelectionStart 	{ get { return mVirtualMonthCalendar.GetSelectionStart(ref mObjectId); } }

		public DateTime SelectionEnd	{ get { return mVirtualMonthCalendar.GetSelectionEnd(ref mObjectId); } }
		#endregion

		#region Methods

		public void SelectDates(DateTime start, DateTime end)
		{
			// Passes the start and end unchanged to the remote side, which applies the range.
			mVirtualMonthCalendar.SelectDates(ref mObjectId, start, end);
		}

		#endregion

		#region Events
		/// <summary>
		/// Static identity key shared by all instances for AddEventHandler and FireEvent.
		/// </summary>
		protected static readonly object DateChangedEvent = new object();

		public event DateRangeEventHandler DateChanged
		{
			add
			{
				AddEventHandler(DateChangedEvent, value);

				// The remote DateChanged is hooked only on the first local add; SubscribedEvents
				// records that the hook exists.
				if (!SubscribedEvents.Contains(DateChangedEvent))
				{
					mVirtualMonthCalendar.DateChanged += new VirtualMonthCalendarEventDelegate(DateChangedEventHandler);
					SubscribedEvents.Add(DateChangedEvent);
				}
			}

			remove
			{
				RemoveEventHandler(DateChangedEvent, value);

				// The remote hook is removed only after the last local handler is gone, and the
				// remote detach is skipped while the container is being destroyed. The key is
				// still cleared, so a later add hooks again.
				if (!IsEventHandlerRegister(DateChangedEvent) && SubscribedEvents.Contains(DateChangedEvent))
				{
					if (! mVirtualControlContainer.IsDestroying)
					{
						mVirtualMonthCalendar.DateChanged -= new VirtualMonthCalendarEventDelegate(DateChangedEventHandler);
					}

					SubscribedEvents.Remove(DateChangedEvent);
				}
			}
		}

		/// <summary>
		/// Turns the remote start and end dates into a DateRangeEventArgs for local handlers, then
		/// returns false.
		/// </summary>
		private bool DateChangedEventHandler(DateTime start, DateTime end)
		{
			FireEvent(DateChangedEvent, new DateRangeEventArgs(start, end));
			return false;
		}

		#endregion
	}
}
