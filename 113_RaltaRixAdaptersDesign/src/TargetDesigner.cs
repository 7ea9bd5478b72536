using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Designer base class of the targets: it creates the project control of its target (named uniquely, under
	/// the control of the parent target, initialized, matched and attached), makes and checks the match rules
	/// of that control, and offers the verbs and services the target designers share.
	/// </summary>
	public abstract class TargetDesigner : ComponentDesigner, ITargetDesigner
	{
		private IDesignerHost mDesignerHost;
		private IComponentChangeService mComponentChangeService;
		private ITargetDesignerContainer mTargetDesignerContainer;
		private IInterrogationUIService mInterrogationUIService;
		private RaltaRix.Design.IInterrogationService mInterrogationService;
		private IMatchRuleDebuggerService mMatchRuleDebuggerService;
		private IControlCreationErrorService mControlCreationErrorService;
		private IAdapterSceenshotService mAdapterScreenshotService;
		private System.Windows.Forms.Design.IUIService mUIService;

		#region Properties

		/// <summary>
		/// The target this designer designs.
		/// </summary>
		public ITarget Target
		{
			get { return Component as ITarget; }
		}

		/// <summary>
		/// The adapter the target belongs to.
		/// </summary>
		protected virtual IAdapter Adapter
		{
			get
			{
				IAdapter adapter = GetService(typeof(IAdapter)) as IAdapter;
				if (adapter == null)
					throw new ServiceNotAvailableException(typeof(IAdapter));
				return adapter;
			}
		}

		/// <summary>
		/// Services resolve lazily on first use and are cached; those the designer cannot work without throw
		/// when absent.
		/// </summary>
		protected virtual IDesignerHost DesignerHost
		{
			get
			{
				if (mDesignerHost == null)
				{
					mDesignerHost = GetService(typeof(IDesignerHost)) as IDesignerHost;
					if (mDesignerHost == null)
						throw new ServiceNotAvailableException(typeof(IDesignerHost));
				}
				return mDesignerHost;
			}
		}

		protected virtual IComponentChangeService ComponentChangeService
		{
			get
			{
				if (mComponentChangeService == null)
				{
					mComponentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
					if (mComponentChangeService == null)
						throw new ServiceNotAvailableException(typeof(IComponentChangeService));
				}
				return mComponentChangeService;
			}
		}

		protected virtual ITargetDesignerContainer TargetDesignerContainer
		{
			get
			{
				if (mTargetDesignerContainer == null)
				{
					mTargetDesignerContainer = GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
					if (mTargetDesignerContainer == null)
						throw new BaseApplicationException("Could not retrieve ITargetDesignerContainer.");
				}
				return mTargetDesignerContainer;
			}
		}

		protected virtual IInterrogationUIService InterrogationUIService
		{
			get
			{
				if (mInterrogationUIService == null)
				{
					mInterrogationUIService = GetService(typeof(IInterrogationUIService)) as IInterrogationUIService;
					if (mInterrogationUIService == null)
						throw new ServiceNotAvailableException(typeof(IInterrogationUIService));
				}
				return mInterrogationUIService;
			}
		}

		protected virtual RaltaRix.Design.IInterrogationService InterrogationService
		{
			get
			{
				if (mInterrogationService == null)
				{
					mInterrogationService = GetService(typeof(RaltaRix.Design.IInterrogationService)) as RaltaRix.Design.IInterrogationService;
					if (mInterrogationService == null)
						throw new ServiceNotAvailableException(typeof(RaltaRix.Design.IInterrogationService));
				}
				return mInterrogationService;
			}
		}

		protected virtual IMatchRuleDebuggerService MatchRuleDebuggerService
		{
			get
			{
				if (mMatchRuleDebuggerService == null)
				{
					mMatchRuleDebuggerService = GetService(typeof(IMatchRuleDebuggerService)) as IMatchRuleDebuggerService;
					if (mMatchRuleDebuggerService == null)
						throw new ServiceNotAvailableException(typeof(IMatchRuleDebuggerService));
				}
				return mMatchRuleDebuggerService;
			}
		}

		/// <summary>
		/// Null when no error service is offered: control creation then only traces its errors.
		/// </summary>
		protected virtual IControlCreationErrorService ControlCreationErrorService
		{
			get
			{
				if (mControlCreationErrorService == null)
					mControlCreationErrorService = GetService(typeof(IControlCreationErrorService)) as IControlCreationErrorService;
				return mControlCreationErrorService;
			}
		}

		protected virtual System.Windows.Forms.Design.IUIService UIService
		{
			get
			{
				if (mUIService == null)
				{
					mUIService = GetService(typeof(System.Windows.Forms.Design.IUIService)) as System.Windows.Forms.Design.IUIService;
					if (mUIService == null)
						throw new ServiceNotAvailableException(typeof(System.Windows.Forms.Design.IUIService));
				}
				return mUIService;
			}
		}

		/// <summary>
		/// The verbs of the designer, as AddVerbs gives them.
		/// </summary>
		public override DesignerVerbCollection Verbs
		{
			get
			{
				List<DesignerVerb> verbs = new List<DesignerVerb>();
				AddVerbs(verbs);
				return new DesignerVerbCollection(verbs.ToArray());
			}
		}

		#endregion

		#region Control creation

		/// <summary>
		/// The type of the project control created for the target; each designer names it.
		/// </summary>
		public abstract Type GetControlType();

		/// <summary>
		/// Creates the control of the target with a name made unique from CreateUniqueName.
		/// </summary>
		public virtual IControl InvokeCreateControl()
		{
			return CreateControl(CreateUniqueName());
		}

		/// <summary>
		/// Creates the project control of the target under the control of its parent target (created first
		/// if it has none), initializes it, makes its match rules and attaches it to the target. A null or
		/// empty name is made from CreateUniqueName.
		/// </summary>
		public virtual IControl CreateControl(string name)
		{
			ITarget target = Target;
			if (target == null)
				throw new BaseApplicationException("The designer has no target to create a control for.");

			string controlName = UpdateUniqueName(name);
			IControl control = (IControl)DesignerHost.CreateComponent(GetControlType(), controlName);

			IControl parent = GetParentControl(control);
			IComponent owner = parent != null ? (IComponent)parent : Adapter;
			ControlList controls = parent != null ? parent.Controls : Adapter.Controls;
			controls.Add(control);
			ComponentChangeService.OnComponentChanged(owner, TypeDescriptor.GetProperties(owner)["Controls"], null, null);

			InitializeControl(control);

			IMatchControl matchControl = control as IMatchControl;
			if (matchControl != null && !CreateControlMatchRules(matchControl, GetParentTargetProvider(control), MatchRuleOption.CreateTorrovioId))
			{
				AddControlError(control, "No match rule could be made that finds " + control.Name + " alone.");
			}

			control.Attach(target);
			return control;
		}

		/// <summary>
		/// Sets the new control up from the target.
		/// </summary>
		public virtual void InitializeControl(IControl control)
		{
			control.Initialize(Target);
		}

		/// <summary>
		/// Makes the given control the control of this designer's target: its match rules are made again for
		/// the target and it is attached to it. False if no match rule finds the target.
		/// </summary>
		public virtual bool ReplaceControl(IControl control)
		{
			if (control == null || Target == null)
				return false;

			IMatchControl matchControl = control as IMatchControl;
			control.Detach();
			if (matchControl != null)
			{
				ClearControlMatchRules(matchControl);
				if (!CreateControlMatchRules(matchControl, GetParentTargetProvider(control), MatchRuleOption.CreateTorrovioId))
				{
					AddControlError(control, "No match rule could be made that finds " + control.Name + " alone.");
					return false;
				}
			}

			control.Attach(Target);
			ComponentChangeService.OnComponentChanged(control, null, null, null);
			return true;
		}

		/// <summary>
		/// Saves a screenshot of the control's target as the adapter's screenshot; nothing when none can be taken.
		/// </summary>
		public virtual void CaptureScreenShot(IControl control)
		{
			IBasicControlTarget basicTarget = (control != null ? control.Target : null) as IBasicControlTarget;
			if (basicTarget == null)
				return;

			Image screenshot = basicTarget.GetScreenShot(false);
			if (screenshot == null)
			{
				Diagnostic.TraceVerbose("TargetDesigner.CaptureScreenShot() - Could not get screenshot.");
				return;
			}

			if (mAdapterScreenshotService == null)
				mAdapterScreenshotService = GetService(typeof(IAdapterSceenshotService)) as IAdapterSceenshotService;
			if (mAdapterScreenshotService != null)
				mAdapterScreenshotService.SaveScreenshot(control.Adapter, screenshot);
		}

		/// <summary>
		/// The target whose control is the parent of the new control: the target's parent target.
		/// </summary>
		protected virtual ITarget GetParentTarget(IControl control)
		{
			return Target != null ? Target.ParentTarget : null;
		}

		/// <summary>
		/// The control of the parent target; created through the parent's designer when it has none yet.
		/// Null for a control at the top of the adapter.
		/// </summary>
		protected virtual IControl GetParentControl(IControl control)
		{
			ITarget parentTarget = GetParentTarget(control);
			if (parentTarget == null)
				return null;
			if (parentTarget.Control != null)
				return parentTarget.Control;

			ITargetDesigner parentDesigner = TargetDesignerContainer.GetDesigner(parentTarget);
			return parentDesigner != null ? parentDesigner.InvokeCreateControl() : null;
		}

		/// <summary>
		/// The provider whose targets a match rule of the control is checked against: the parent control's
		/// target, or the adapter for a control at the top.
		/// </summary>
		protected virtual ITargetProvider GetParentTargetProvider(IControl control)
		{
			IControl parent = control != null ? control.Parent : null;
			if (parent != null)
				return parent.Target as ITargetProvider;
			return control != null && control.Adapter != null ? control.Adapter : Adapter;
		}

		/// <summary>
		/// True when a control above the given one is an X-ray clone or is not matched by its Torrovio id,
		/// so that the given control cannot be matched by its Torrovio id either.
		/// </summary>
		protected bool IsChildOfCloneOrLegacyControl(IControl control)
		{
			for (IControl parent = control != null ? control.Parent : null; parent != null; parent = parent.Parent)
			{
				IMatchControl matchParent = parent as IMatchControl;
				if (matchParent != null && (matchParent.IsXrayClone || !matchParent.IsMatchedWithTorrovioID))
					return true;
			}
			return false;
		}

		private void AddControlError(IControl control, string error)
		{
			Diagnostic.TraceWarning(TraceCategory.ADAPTERS, "TargetDesigner: " + error);
			IControlCreationErrorService errorService = ControlCreationErrorService;
			if (errorService != null)
				errorService.AddError(control, error);
		}

		#endregion

		#region Names

		/// <summary>
		/// A name for the control made from the target's text or name, else from the control type.
		/// </summary>
		protected virtual string CreateUniqueName()
		{
			ITarget target = Target;
			string baseName = null;
			if (target != null)
			{
				baseName = target.Text;
				if (string.IsNullOrEmpty(MakeIdentifier(baseName)))
					baseName = target.Name;
			}
			if (string.IsNullOrEmpty(MakeIdentifier(baseName)))
				baseName = GetControlType().Name;
			return CreateUniqueName(baseName);
		}

		/// <summary>
		/// The base name made an identifier, with a number added if the project holds that name already.
		/// </summary>
		protected virtual string CreateUniqueName(string baseName)
		{
			string name = MakeIdentifier(baseName);
			if (string.IsNullOrEmpty(name))
				name = GetControlType().Name;

			IContainer container = DesignerHost.Container;
			if (container.Components[name] == null)
				return name;

			int index = 1;
			while (container.Components[name + index] != null)
				index++;
			return name + index;
		}

		/// <summary>
		/// The name a control asked for under the given name gets: that name made unique, or one made from the
		/// target when none is given.
		/// </summary>
		public virtual string UpdateUniqueName(string baseName)
		{
			return string.IsNullOrEmpty(baseName) ? CreateUniqueName() : CreateUniqueName(baseName);
		}

		private static string MakeIdentifier(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			StringBuilder name = new StringBuilder();
			foreach (char c in text)
			{
				if (char.IsLetterOrDigit(c) || c == '_')
					name.Append(c);
			}
			if (name.Length > 0 && char.IsDigit(name[0]))
				name.Insert(0, '_');
			return name.ToString();
		}

		#endregion

		#region Match rules

		/// <summary>
		/// Makes the match rules of the control; by default its general property rules.
		/// </summary>
		public virtual bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			return CreateGeneralPropertyMatchRules(control, provider);
		}

		/// <summary>
		/// Makes the match rules of the control without Torrovio ids.
		/// </summary>
		public virtual bool CreateLegacyMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			return CreateControlMatchRules(control, provider, matchRuleOption == MatchRuleOption.CreateTorrovioId ? MatchRuleOption.None : matchRuleOption);
		}

		/// <summary>
		/// Removes all match rules of the control and takes them out of the project.
		/// </summary>
		public virtual void ClearControlMatchRules(IMatchControl control)
		{
			List<MatchRule> rules = new List<MatchRule>();
			foreach (object rule in control.MatchRules)
			{
				if (rule is MatchRule)
					rules.Add((MatchRule)rule);
			}
			control.MatchRules.Clear();
			foreach (MatchRule rule in rules)
				DestroyMatchRule(rule);
		}

		/// <summary>
		/// The match rules that hold for any target; none by default.
		/// </summary>
		protected virtual bool CreateGeneralPropertyMatchRules(IMatchControl control, ITargetProvider provider)
		{
			return false;
		}

		/// <summary>
		/// Matches the control by the text of its target; none by default.
		/// </summary>
		protected virtual bool CreateTextMatchRule(IMatchControl control, ITargetProvider provider)
		{
			return false;
		}

		/// <summary>
		/// Adds a control children rule that matches the control's children on their own.
		/// </summary>
		protected bool CreateAutoControlChildrenMatchRule(IMatchControl control, ITargetProvider provider)
		{
			return CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.MatchRules.AutoControlChildrenMatchRule), control, provider);
		}

		/// <summary>
		/// Creates a match rule of the given type in the project, initializes it from the target and adds it to
		/// the control, without checking what it matches.
		/// </summary>
		protected MatchRule CreateMatchRule(Type matchRuleType, IMatchControl control)
		{
			MatchRule rule = (MatchRule)DesignerHost.CreateComponent(matchRuleType);
			InitializeMatchRule(rule, control);
			return rule;
		}

		/// <summary>
		/// Initializes the rule from the target and adds it to the control.
		/// </summary>
		protected void InitializeMatchRule(MatchRule rule, IMatchControl control)
		{
			rule.Initialize(control, Target);
			control.MatchRules.Add(rule);
		}

		/// <summary>
		/// Creates a match rule of the given type and keeps it if, with it, the control finds its target and
		/// no other among the provider's targets.
		/// </summary>
		protected bool CreateAndValidateMatchRule(Type matchRuleType, IMatchControl control, ITargetProvider provider)
		{
			MatchRule rule = (MatchRule)DesignerHost.CreateComponent(matchRuleType);
			return InitializeAndValidateMatchRule(rule, control, provider);
		}

		/// <summary>
		/// Initializes the rule and keeps it on the control if the rule applies to the target and the control
		/// then matches the target alone among the provider's targets; else the rule is taken off again.
		/// </summary>
		protected bool InitializeAndValidateMatchRule(MatchRule rule, IMatchControl control, ITargetProvider provider)
		{
			ITarget target = Target;
			if (target == null || !rule.AllowMatchRule(control, target))
			{
				DestroyMatchRule(rule);
				return false;
			}

			InitializeMatchRule(rule, control);
			if (MatchesTargetAlone(control, provider, target))
				return true;

			control.MatchRules.Remove(rule);
			DestroyMatchRule(rule);
			return false;
		}

		/// <summary>
		/// Takes a match rule out of the project (a rule no designer host holds is only disposed).
		/// </summary>
		private void DestroyMatchRule(MatchRule rule)
		{
			if (rule.Site != null)
				DesignerHost.DestroyComponent(rule);
			else
				rule.Dispose();
		}

		private static bool MatchesTargetAlone(IMatchControl control, ITargetProvider provider, ITarget target)
		{
			if (!control.IsMatch(target))
				return false;
			if (provider == null)
				return true;

			ICollection targets = provider.GetTargets(control);
			if (targets == null)
				return true;

			foreach (object candidate in targets)
			{
				ITarget other = candidate as ITarget;
				if (other != null && !object.ReferenceEquals(other, target) && control.IsMatch(other))
					return false;
			}
			return true;
		}

		#endregion

		#region Verbs

		/// <summary>
		/// Shows the form in which the methods of the target are called by hand.
		/// </summary>
		public void ShowTestTargetMethods(object sender)
		{
			if (Target == null)
			{
				Diagnostic.TraceError("TargetDesigner.ShowTestTargetMethods() - Target is null, will not show test methods form.");
				return;
			}

			// The form is disposed once the dialog closes.
			using (TestMethodsForm form = new TestMethodsForm(Target))
			{
				UIService.ShowDialog(form);
			}
		}

		/// <summary>
		/// Adds the verbs of the designer; the base offers none.
		/// </summary>
		protected virtual void AddVerbs(IList<DesignerVerb> verbs)
		{
		}

		/// <summary>
		/// The verb whose text is the given one, or null.
		/// </summary>
		public DesignerVerb GetDesignerVerb(string displayText)
		{
			foreach (DesignerVerb verb in Verbs)
			{
				if (string.Equals(verb.Text, displayText, StringComparison.Ordinal))
					return verb;
			}
			return null;
		}

		#endregion
	}
}
