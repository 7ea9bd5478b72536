using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual.VirtualMatchRules;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Designer of a virtual target (a control inside a virtual control container). The specific
	/// virtual target designers of this namespace derive from it and name the control type to create.
	/// </summary>
	public class VirtualControlDesigner : InterrogationTargetDesigner
	{
		private VirtualControl mVirtualControl;

		/// <summary>The virtual target this designer designs.</summary>
		public VirtualControl VirtualControl
		{
			get { return mVirtualControl; }
		}

		public override void Initialize(IComponent component)
		{
			mVirtualControl = component as VirtualControl;
			if (mVirtualControl == null)
				throw new ApplicationException("Component is not a VirtualControl.");

			base.Initialize(component);
		}

		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.Control);
		}

		/// <summary>
		/// Matches a virtual control by its id where the target has one, else by its label.
		/// </summary>
		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			if (!string.IsNullOrEmpty(VirtualControl.ID))
			{
				VirtualControlIdMatchRule idRule = new VirtualControlIdMatchRule();
				idRule.Initialize(VirtualControl);
				control.MatchRules.Add(idRule);
				return true;
			}

			VirtualControlLabelMatchRule labelRule = new VirtualControlLabelMatchRule();
			labelRule.Initialize(VirtualControl);
			if (string.IsNullOrEmpty(labelRule.Text))
				return false;
			control.MatchRules.Add(labelRule);
			return true;
		}

		/// <summary>
		/// Matches the virtual control by its virtual class name, kept only if that alone finds the target.
		/// </summary>
		protected bool CreateVirtualClassNameMatchRule(IMatchControl control, ITargetProvider provider)
		{
			if (string.IsNullOrEmpty(VirtualControl.VirtualClassName))
				return false;
			return CreateAndValidateMatchRule(typeof(VirtualClassNameMatchRule), control, provider);
		}

		protected override ITarget GetParentTarget(IControl control)
		{
			return VirtualControl.ParentTarget;
		}

		public override void FlashHighlight()
		{
			Highlight();
		}

		/// <summary>
		/// In debug matching only a target under the parent of the selected control may be picked, in
		/// replace mode only one whose control type fits the selected control.
		/// </summary>
		protected override bool AllowSelection(string mode)
		{
			IControl selectedControl = MatchRuleDebuggerService.SelectedControl;
			switch (mode)
			{
				case DEBUG_MATCHING_MODE:
					if (selectedControl == null)
						return false;
					if (selectedControl.Parent == null)
						return VirtualControl.ParentTarget == null;
					return selectedControl.Parent.Target != null && selectedControl.Parent.Target == VirtualControl.ParentTarget;
				case REPLACE_CONTROL_MODE:
					return selectedControl != null && selectedControl.GetType().IsAssignableFrom(GetControlType());
				default:
					return true;
			}
		}

		/// <summary>
		/// The designer of the child target under the point gets the point first; if it has none, the point
		/// falls on this control if it is selectable.
		/// </summary>
		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode)
		{
			return GetDesignerAtPointInternal(pt, mode);
		}

		/// <summary>
		/// The child-first lookup of <see cref="GetDesignerAtPoint"/>, kept for designers that override it.
		/// </summary>
		protected IInterrogationTargetDesigner GetDesignerAtPointInternal(Point pt, string mode)
		{
			IInterrogationTargetDesigner child = GetChildDesignerAtPoint(pt);
			if (child != null && child != this)
			{
				IInterrogationTargetDesigner result = child.GetDesignerAtPoint(pt, mode);
				if (result != null)
					return result;
			}
			return AllowSelection(mode) ? this : null;
		}

		/// <summary>
		/// The designer of the visible child target whose screen rectangle holds the point; each such child is
		/// passed on with the area of its rectangle.
		/// </summary>
		protected virtual IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point)
		{
			Dictionary<IControlTarget, int> answerControls = new Dictionary<IControlTarget, int>();
			foreach (ITarget child in VirtualControl.GetTargets())
			{
				IControlTarget childTarget = child as IControlTarget;
				if (childTarget == null || !childTarget.Visible)
					continue;
				Rectangle bounds = childTarget.ScreenRectangle;
				if (bounds.Contains(point))
					answerControls[childTarget] = bounds.Width * bounds.Height;
			}
			return GetChildDesignerFromControls(answerControls);
		}

		/// <summary>
		/// Picks the designer among the children under the point: the smallest one, which lies on top.
		/// </summary>
		protected virtual IInterrogationTargetDesigner GetChildDesignerFromControls(Dictionary<IControlTarget, int> answerControls)
		{
			IControlTarget smallest = null;
			int smallestArea = int.MaxValue;
			foreach (KeyValuePair<IControlTarget, int> answer in answerControls)
			{
				if (answer.Value < smallestArea)
				{
					smallest = answer.Key;
					smallestArea = answer.Value;
				}
			}
			return smallest == null ? null : TargetDesignerContainer.GetDesigner(smallest) as IInterrogationTargetDesigner;
		}
	}
}
