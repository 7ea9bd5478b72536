using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Represents an automation-ready DateTimePicker control: its value is read and set on the
	/// attached <see cref="IDateTimePickerTarget"/>, whose ValueChanged is raised here.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.DateTimePicker))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class DateTimePicker : Control
	{
		[EventName("ValueChanged")]
		protected static readonly object ValueChangedEvent = new object();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Description("Gets or sets the date and time of the control.")]
		public virtual DateTime Value
		{
			get { return VerifyDateTimePickerTarget().ValueAsDateTime; }
			set { VerifyDateTimePickerTarget().ValueAsDateTime = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IDateTimePickerTarget DateTimePickerTarget
		{
			get { return ControlTarget as IDateTimePickerTarget; }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IDateTimePickerTarget VerifyDateTimePickerTarget()
		{
			return VerifyTarget() as IDateTimePickerTarget;
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(IDateTimePickerTarget);
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			if (Events[ValueChangedEvent] != null)
				DateTimePickerTarget.ValueChanged += OnValueChanged;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			if (Events[ValueChangedEvent] != null)
				DateTimePickerTarget.ValueChanged -= OnValueChanged;
		}

		protected virtual void OnValueChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(ValueChangedEvent, args);
		}

		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Category("Action")]
		[Description("Occurs when the value of the control changes.")]
		public event EventHandler ValueChanged
		{
			add { AddEventHandler(ValueChangedEvent, value, () => DateTimePickerTarget.ValueChanged += OnValueChanged); }
			remove { RemoveEventHandler(ValueChangedEvent, value, () => DateTimePickerTarget.ValueChanged -= OnValueChanged); }
		}
	}
}
