using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Represents an automation-ready RadioButton control: its checked state is read and set on the
	/// attached <see cref="IRadioButtonTarget"/>, whose CheckedChanged is raised here.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.RadioButton))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RadioButton : Control
	{
		[EventName("CheckedChanged")]
		protected static readonly object CheckedChangedEvent = new object();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Description("Gets or sets a value indicating whether the radio button is checked.")]
		public virtual bool Checked
		{
			get { return VerifyRadioButtonTarget().Checked; }
			set { VerifyRadioButtonTarget().Checked = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IRadioButtonTarget RadioButtonTarget
		{
			get { return ControlTarget as IRadioButtonTarget; }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual IRadioButtonTarget VerifyRadioButtonTarget()
		{
			return VerifyTarget() as IRadioButtonTarget;
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(IRadioButtonTarget);
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			if (Events[CheckedChangedEvent] != null)
				RadioButtonTarget.CheckedChanged += OnCheckedChanged;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			if (Events[CheckedChangedEvent] != null)
				RadioButtonTarget.CheckedChanged -= OnCheckedChanged;
		}

		protected virtual void OnCheckedChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(CheckedChangedEvent, args);
		}

		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Category("Action")]
		[Description("Occurs when the control's checked value is changed.")]
		public event EventHandler CheckedChanged
		{
			add { AddEventHandler(CheckedChangedEvent, value, () => RadioButtonTarget.CheckedChanged += OnCheckedChanged); }
			remove { RemoveEventHandler(CheckedChangedEvent, value, () => RadioButtonTarget.CheckedChanged -= OnCheckedChanged); }
		}
	}
}
