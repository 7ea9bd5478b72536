/*
 * Design-time support for windowed ActiveX controls. Initialize checks that the component is an
 * ActiveXControlTarget and keeps it, and the other overrides read it without a null check. Both
 * match-rule creation and unique naming prefer the control's VBControlName when it holds any
 * non-blank text. Otherwise they defer to the inherited WindowDesigner behaviour. Every new flow
 * item built from this designer uses the generic Control type.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.ActiveX.Design
{
	internal class ActiveXControlDesigner : WindowDesigner
	{
		/// <summary>
		/// Assigned only by Initialize, and read by CreateControlMatchRules and CreateUniqueName,
		/// which must not run before it.
		/// </summary>
		private ActiveXControlTarget mActiveXControlTarget;

		#region WindowDesigner Overrides

		/// <summary>
		/// Gets the type of TestStudio control when creating a new Test Flow Item using the target
		/// <remarks>The type returned MUST be a class that inherits from <see cref="RaltaRix.Adapters.Control"/></remarks>
		/// </summary>
		/// <returns></returns>
		public override Type GetControlType()
		{
			return typeof(Adapters.Controls.Control);
		}
		/// <summary>
		/// Initialize the designer for a give window target.
		/// </summary>
		/// <param name="component">The reference to the window being designed.</param>
        /// <exception cref="Torrovio.Exceptions.BaseApplicationException">If the <b><i><c>component</c></i></b> is not an <b><i><c>ActiveXControlTarget</c></i></b></exception>
		public override void Initialize(IComponent component)
		{
			// A failed cast gives null, which the next check turns into the application exception
			// before base initialization.
			mActiveXControlTarget = component as ActiveXControlTarget;
			if (mActiveXControlTarget == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not a ActiveXControlTarget.");
			
			base.Initialize (component);
		}
		/// <summary>
		/// Create and setup [valid] match rules for the window target associated to this designer based on the 
		/// <see cref="RaltaRix.Adapters.Design.MatchRuleOption"/>.
		/// </summary>
		/// <param name="control">The control, if any, that holds the scripts that will use these match rules.</param>
		/// <param name="provider">The provider if running in TestStudio.</param>
		/// <param name="matchRuleOption">Indicates the tyep of match properties to use.  Specifically either \'Best Match\' or \'Exact Match\'.</param>
		public override bool CreateControlMatchRules(IMatchControl control, Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			bool vbNameAdded = false;
			// Trim makes a whitespace-only name count as absent, so a name of "  " skips the VB
			// rule.
			if (mActiveXControlTarget.VBControlName != null && mActiveXControlTarget.VBControlName.Trim() != String.Empty)
				vbNameAdded = CreateAndValidateMatchRule(typeof(VisualBasicControlNameMatchRule), control, provider);

			// Because || short-circuits, a created and validated VB name rule means the base
			// rules, and so matchRuleOption, are never used. The base rules run only when no VB
			// rule was added.
			return vbNameAdded || base.CreateControlMatchRules(control, provider, matchRuleOption);
		}

		/// <summary>
		/// Create a unique in the class of the target.
		/// </summary>
		/// <returns>The name</returns>
		protected override string CreateUniqueName()
		{
			// A name such as "Command1" seeds the unique name directly, while a null or blank name
			// falls back to the base naming.
			if (mActiveXControlTarget.VBControlName != null && mActiveXControlTarget.VBControlName.Trim() != String.Empty)
				return CreateUniqueName(mActiveXControlTarget.VBControlName);
			return base.CreateUniqueName();
		}

		#endregion
	}
}
