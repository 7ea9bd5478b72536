/*
 * Base designer for interrogation targets; it turns mouse events into highlighting and into an
 * action chosen by the current mode string. Subclasses decide which modes allow selection and how
 * to highlight or find the designer under a point. It also decides when a control gets an
 * X-ray-based id match rule, falling back to legacy matching otherwise.
 */
using System;
using System.Drawing;
using RaltaRix.Utils;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Xray;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Design
{
	/// <summary>
	/// Designer base class for interrogation targets
	/// </summary>
	public abstract class InterrogationTargetDesigner : TargetDesigner, IInterrogationTargetDesigner
	{
		public const string DEFAULT_MODE = "Default";
		public const string DEBUG_MATCHING_MODE = "Debug Matching";
		public const string REPLACE_CONTROL_MODE = "Replace Control";

		public abstract IInterrogationTargetDesigner GetDesignerAtPoint(Point pt, string mode);
		public abstract void FlashHighlight();
		protected abstract bool AllowSelection(string mode);

		/// <summary>
		/// The adapter designer's interrogation service (its modes and web page options), from the site.
		/// </summary>
		protected InterrogationService InterrogationService
		{
			get { return GetService(typeof(RaltaRix.Design.IInterrogationService)) as InterrogationService; }
		}

		public virtual void OnMouseUp(string mode)
		{
			// Unrecognized modes, including DEFAULT_MODE, fall to the default branch and create a
			// control.
			switch (mode)
			{
				case DEBUG_MATCHING_MODE:
					if (AllowSelection(mode))
					{
						UnHighlight();
						PerformDebugMatching();
					};
					break;
				case REPLACE_CONTROL_MODE:
					if (AllowSelection(mode))
					{
						UnHighlight();
						ReplaceControl(MatchRuleDebuggerService.SelectedControl);
					}
					break;
				default:
					if (AllowSelection(mode))
					{
						UnHighlight();
						InvokeCreateControl();
					}
					break;
			};
		}

		public virtual void OnMouseEnter(string mode)
		{
			if (AllowSelection(mode))
				Highlight();
		}

		public virtual void OnMouseLeave(string mode)
		{
			if (AllowSelection(mode))
				UnHighlight();
		}

		protected virtual void PerformDebugMatching()
		{
			MatchRuleDebuggerService.SelectedTarget = Target;
		}

		public virtual void Highlight()
		{
			Invert();
		}

		public virtual void UnHighlight()
		{
			Invert();
		}

		/// <summary>
		/// Subclasses must override either this or both Highlight and UnHighlight; the defaults
		/// route to this method.
		/// </summary>
		protected virtual void Invert()
		{
			throw new NotImplementedException("Please implement either Invert or Highlight/UnHighlight");
		}

		protected virtual void AddXrayFallbackError(IControl control)
		{
			IControlCreationErrorService errorService = GetService(typeof(IControlCreationErrorService)) as IControlCreationErrorService;
			errorService.AddError(control, "Unable to identify " + control.Name + " using X-ray Vision, falling back to legacy matching.");
		}

		/// <summary>
		/// Returns true only when X-ray vision is enabled on the adapter and in use on the target,
		/// the option requests an id, no clone or legacy ancestor blocks it, the id is at least
		/// TorrovioIdGenerator.MinimumDynamicId, and the subclass creates the rule.
		/// IsMatchedWithTorrovioID is always set to match the result.
		/// </summary>
		protected bool TryCreateTorrovioIdMatchRule(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			if (control == null || !(control.Target is Target))
			{
				if (control != null)
					control.IsMatchedWithTorrovioID = false;
				return false;
			}

			Target controlTarget = control.Target as Target;

			if (control.Adapter.EnableXrayVision && controlTarget.XrayInUse && matchRuleOption == MatchRuleOption.CreateTorrovioId)
			{
				bool preventTorrovioId = false;
				if (control is IXrayControl xrayControl && xrayControl.ReplaceMatchRulesWhenCloning)
				{
					preventTorrovioId = IsChildOfCloneOrLegacyControl(control);
				}

				if (!preventTorrovioId)
				{
					if (controlTarget.TorrovioId >= TorrovioIdGenerator.MinimumDynamicId && CreateTorrovioIdMatchRule(control, provider))
					{
						control.IsMatchedWithTorrovioID = true;
						return true;
					}

					// A failed attempt records a fallback error; blocked or ineligible controls do
					// not.
					AddXrayFallbackError(control);
				}
			}

			control.IsMatchedWithTorrovioID = false;
			return false;
		}

		protected virtual bool CreateTorrovioIdMatchRule(IMatchControl control, ITargetProvider provider)
		{
			return false;
		}
	}
}
