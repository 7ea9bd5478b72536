/*
 * Exposes a progress bar target's range and value, and raises two events from one target
 * subscription. Minimum, Maximum and Value go through VerifyProgressBarTarget, with Value reading
 * and writing the target's ValueAsInt. The target's ValueChanged drives OnValueChanged, which
 * raises MaximumValueReached once the value has reached the maximum and then raises ValueChanged.
 * Both public events share that single subscription. Each event's add and remove callbacks
 * therefore hook or unhook the target only when the other event has no handlers, while
 * RegisterEvents and UnregisterEvents act when either event has handlers.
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
	[ToolboxBitmap(typeof(System.Windows.Forms.ProgressBar))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ProgressBar : Control
	{
		/// <summary>
		/// Identity key whose presence in Events, or that of MaximumValueReachedEvent, decides
		/// whether the target's ValueChanged is hooked.
		/// </summary>
		[EventName("ValueChanged")]
		protected static readonly object ValueChangedEvent = new object();
		/// <summary>
		/// This key shares the target's ValueChanged hookup. It is raised only from OnValueChanged.
		/// </summary>
		[EventName("MaximumValueReached")]
		protected static readonly object MaximumValueReachedEvent = new object();

		#region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public virtual int Minimum
		{
			get 
			{
				IProgressBarTarget target = VerifyProgressBarTarget();
				return target.Minimum;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public virtual int Maximum
		{
			get 
			{
				IProgressBarTarget target = VerifyProgressBarTarget();
				return target.Maximum;
			}
		}

		/// <summary>
		/// Marked Sensitive and, unlike Minimum and Maximum, not virtual. Reads and writes go to
		/// the target's ValueAsInt.
		/// </summary>
		[Torrovio.RaltaRix.Sensitive]
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public int Value
		{
			get 
			{
				IProgressBarTarget target = VerifyProgressBarTarget();
				return target.ValueAsInt;
			}
			set 
			{
				IProgressBarTarget target = VerifyProgressBarTarget();
				target.ValueAsInt = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IProgressBarTarget ProgressBarTarget 
		{
            // Unverified cast used by the event hookup and by OnValueChanged. It is null when
            // there is no progress bar target.
            get { return this.ControlTarget as IProgressBarTarget; }
		}

        #endregion

        #region Methods

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected IProgressBarTarget VerifyProgressBarTarget()
		{
			return this.VerifyTarget() as IProgressBarTarget;
		}

		protected override System.Type GetAllowedTargetType()
		{
			return typeof(IProgressBarTarget);
		}

        /// <summary>
        /// The base registration runs first here, whereas MonthCalendar hooks its own event before
        /// calling the base.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            // A ValueChanged or a MaximumValueReached handler hooks the target. MaximumValueReached
            // arrives solely through this hookup, because it is raised from OnValueChanged.
            if (this.Events[ValueChangedEvent] != null || this.Events[MaximumValueReachedEvent] != null)
            {
                this.ProgressBarTarget.ValueChanged += new EventHandler(this.OnValueChanged);
            }
        }

        protected override void UnregisterEvents()
        {
            // The same either-handler test as RegisterEvents decides the unhook, so one
            // subscription is removed whether one or both events have handlers.
            base.UnregisterEvents();
            if (this.Events[ValueChangedEvent] != null || this.Events[MaximumValueReachedEvent] != null)
            {
                this.ProgressBarTarget.ValueChanged -= new EventHandler(this.OnValueChanged);
            }
        }


		#endregion
		#region Events

		protected virtual void OnValueChanged(object sender, EventArgs e)
		{
			// Reads the target's current ValueAsInt and Maximum on each change. With Maximum 100,
			// a change to 100 or above raises MaximumValueReached and then ValueChanged, while a
			// change to 99 raises only ValueChanged. Every further change while at or above the
			// maximum raises MaximumValueReached again.
			if (this.ProgressBarTarget.ValueAsInt >= this.ProgressBarTarget.Maximum)
			{
				this.FireEventAsynchronously(MaximumValueReachedEvent, e);
			}

			this.FireEventAsynchronously(ValueChangedEvent, e);
		}

		[ExpeditorPropertyDefinition("Value", ValueSource.Property, "Value", ValueSetTechnique.Property, "Value")]
		public event EventHandler ValueChanged 
		{
			add
			{
				// Same lazy target hookup as MonthCalendar.DateChanged, unless a MaximumValueReached handler hooked it already.
				this.AddEventHandler(ValueChangedEvent, value, new MethodInvoker(() => { if (this.Events[MaximumValueReachedEvent] == null) this.ProgressBarTarget.ValueChanged += new EventHandler(this.OnValueChanged); }));
			}
			remove 
			{
				this.RemoveEventHandler(ValueChangedEvent, value, new MethodInvoker(() => { if (this.Events[MaximumValueReachedEvent] == null) this.ProgressBarTarget.ValueChanged -= new EventHandler(this.OnValueChanged); }));
			}
		}
		
		/// <summary>
		/// The attribute names this event MaximumReached and gives no value source or set
		/// technique.
		/// </summary>
		[ExpeditorPropertyDefinition("MaximumReached")]
		public event EventHandler MaximumValueReached 
		{
			add
			{
				// The target is hooked here unless a ValueChanged handler hooked it already.
				this.AddEventHandler(MaximumValueReachedEvent, value, new MethodInvoker(() => { if (this.Events[ValueChangedEvent] == null) this.ProgressBarTarget.ValueChanged += new EventHandler(this.OnValueChanged); }));
			}
			// Unhooks the target only when no ValueChanged handlers remain stored, leaving the
			// shared subscription in place for them.
			remove 
			{
				this.RemoveEventHandler(MaximumValueReachedEvent, value, new MethodInvoker(() => { if (this.Events[ValueChangedEvent] == null) this.ProgressBarTarget.ValueChanged -= new EventHandler(this.OnValueChanged); }));
			}
		}

		#endregion
	}
}
