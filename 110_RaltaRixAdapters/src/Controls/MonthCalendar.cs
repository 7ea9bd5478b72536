/*
 * Exposes a month calendar target's selection state and its DateChanged notification through a
 * control wrapper. The properties and SelectDates go through VerifyMonthCalendarTarget, and
 * GetAllowedTargetType restricts targets to IMonthCalendarTarget. The target's DateChanged is
 * hooked to OnDateChanged only when this control holds DateChanged handlers, either through the
 * callback given to AddEventHandler or in RegisterEvents. OnDateChanged then re-raises the event
 * under DateChangedEvent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	[ToolboxBitmap(typeof(System.Windows.Forms.MonthCalendar))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class MonthCalendar : Control
	{
		[EventName("DateChanged")]
		protected static readonly object DateChangedEvent = new object();

        #region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public virtual bool MultiSelect
		{
			get 
			{
				IMonthCalendarTarget target = VerifyMonthCalendarTarget();
				return target.MultiSelect;
			}
		}	

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public virtual DateTime SelectedDate
		{
			get 
			{
				IMonthCalendarTarget target = VerifyMonthCalendarTarget();
				return target.SelectedDate;
			}
			// Assigns through the target. Subscribers hear of the change only if the target raises
			// its own DateChanged.
			set 
			{
				IMonthCalendarTarget target = VerifyMonthCalendarTarget();
				target.SelectedDate = value;
			}
		}		

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public virtual DateTime SelectionStart
		{
			get 
			{
				IMonthCalendarTarget target = VerifyMonthCalendarTarget();
				return target.SelectionStart;
			}
		}		

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Normal)]
        public virtual DateTime SelectionEnd
        {
            get
            {
                IMonthCalendarTarget target = VerifyMonthCalendarTarget();
                return target.SelectionEnd;
            }
        }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IMonthCalendarTarget MonthCalendarTarget 
		{
			// Unverified cast of ControlTarget, used for event hookup. It is null when there is no
			// target or the target is of another type.
			get {return this.ControlTarget as IMonthCalendarTarget;}
		}

		#endregion

		#region Methods

        [MemberVisibility(MemberVisibilityLevel.Normal)]
		public void SelectDates(DateTime start, DateTime end)
		{
			IMonthCalendarTarget target = VerifyMonthCalendarTarget();
			target.SelectDates(start ,end);
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IMonthCalendarTarget VerifyMonthCalendarTarget()
		{
			return this.VerifyTarget() as IMonthCalendarTarget;
		}

		protected override System.Type GetAllowedTargetType()
		{
			return typeof(IMonthCalendarTarget);
		}

		protected override void RegisterEvents()
		{
			// Hooks the target only when at least one DateChanged handler is stored, so an
			// unobserved calendar adds no subscription.
			if (this.Events[DateChangedEvent] != null)
			{
				MonthCalendarTarget.DateChanged += new DateRangeEventHandler(this.OnDateChanged);
			}
			base.RegisterEvents();
		}

		protected override void UnregisterEvents()
		{
			// Mirrors RegisterEvents. The same handler-presence test decides the unhook, so the
			// subscription is removed only if handlers are still stored when this runs.
			if (this.Events[DateChangedEvent] != null)
			{
				MonthCalendarTarget.DateChanged -= new DateRangeEventHandler(this.OnDateChanged);
			}
			base.UnregisterEvents();
		}

		#endregion

		#region Events

		protected virtual void OnDateChanged(object sender, DateRangeEventArgs e)
		{
			// Passes the DateRangeEventArgs from the target through unchanged to DateChanged
			// subscribers.
			this.FireEventAsynchronously(DateChangedEvent, e);
		}

		public event DateRangeEventHandler DateChanged 
		{
			add
			{
				// The callback hooks the target's DateChanged to OnDateChanged, and the remove
				// accessor passes the matching unhook.
				this.AddEventHandler(DateChangedEvent, value, new MethodInvoker(() => MonthCalendarTarget.DateChanged += new DateRangeEventHandler(this.OnDateChanged)));
			}
			remove 
			{
                this.RemoveEventHandler(DateChangedEvent, value, new MethodInvoker(() => MonthCalendarTarget.DateChanged -= new DateRangeEventHandler(this.OnDateChanged)));
			}
		}
		#endregion
	}
}
