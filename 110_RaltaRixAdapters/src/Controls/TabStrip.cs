using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Represents an automation-ready TabStrip control: its tabs and selected tab are those of the
	/// attached <see cref="ITabStripTarget"/>, whose SelectedIndexChanged is raised here.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TabStrip : Control
	{
		[EventName("SelectedIndexChanged")]
		protected static readonly object SelectedIndexChangedEvent = new object();

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Description("Gets the captions of the tabs.")]
		public virtual string[] Tabs
		{
			get { return VerifyTabStripTarget().Tabs; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Description("Gets or sets the index of the selected tab.")]
		public virtual int SelectedIndex
		{
			get { return VerifyTabStripTarget().SelectedIndex; }
			set { VerifyTabStripTarget().SelectedIndex = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual ITabStripTarget TabStripTarget
		{
			get { return ControlTarget as ITabStripTarget; }
		}

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual ITabStripTarget VerifyTabStripTarget()
		{
			return VerifyTarget() as ITabStripTarget;
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(ITabStripTarget);
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			if (Events[SelectedIndexChangedEvent] != null)
				TabStripTarget.SelectedIndexChanged += OnSelectedIndexChanged;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			if (Events[SelectedIndexChangedEvent] != null)
				TabStripTarget.SelectedIndexChanged -= OnSelectedIndexChanged;
		}

		protected virtual void OnSelectedIndexChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(SelectedIndexChangedEvent, args);
		}

		[MemberVisibility(MemberVisibilityLevel.Normal)]
		[Category("Action")]
		[Description("Occurs when the selected tab changes.")]
		public event EventHandler SelectedIndexChanged
		{
			add { AddEventHandler(SelectedIndexChangedEvent, value, () => TabStripTarget.SelectedIndexChanged += OnSelectedIndexChanged); }
			remove { RemoveEventHandler(SelectedIndexChangedEvent, value, () => TabStripTarget.SelectedIndexChanged -= OnSelectedIndexChanged); }
		}
	}
}
