/*
 * Designs HTML form elements. Names come from the form's Name, then its Id, then the base order;
 * the control type is Form; and match rules are tried in a chain that extends the base one with
 * form name, action, target and method rules. Each form rule is attempted only when its attribute
 * holds a usable value, and the chain stops at the first rule that is created.
 */
#pragma warning disable 1591
namespace RaltaRix.Adapters.Web.Design
{
	using System;
	using RaltaRix.Adapters.Web;
	using RaltaRix.Adapters.Web.Controls;
	using RaltaRix.Adapters.Design;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using RaltaRix.Adapters.Web.MatchRules;
	using RaltaRix.Adapters.Web.WebBase.Targets;

	/// <summary>
	///Provides design-time support for HtmlFormElement.
	/// </summary>
	public class HtmlFormElementDesigner : HtmlElementDesigner
	{
		
		#region Public Properties

		public HtmlFormElement HtmlFormElement
		{
			get { return mHtmlFormElement; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// A non-empty Name wins over a non-empty Id, so a form with Id "login" and no Name is
		/// named from "login". With both empty, the base tries Value, Name, Id and then inner text.
		/// </summary>
		protected override string CreateUniqueName()
		{
			if( !String.IsNullOrEmpty(HtmlFormElement.Name))
			{
				return CreateUniqueName(HtmlFormElement.Name);
			}
			if( !String.IsNullOrEmpty(HtmlFormElement.Id))
			{
				return CreateUniqueName(HtmlFormElement.Id);
			}
			return base.CreateUniqueName ();
		}

		/// <summary>
		/// Stores the form before base initialization; any other component type throws
		/// BaseApplicationException.
		/// </summary>
		public override void Initialize(IComponent component)
		{
			mHtmlFormElement = component as HtmlFormElement;
			if( mHtmlFormElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlFormElement.");

			base.Initialize (component);
		}

		public override Type GetControlType()
		{
			// Form is resolved through this file's imports, which do not include
			// System.Windows.Forms.
			return typeof(Form);
		}

		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{
			// Order matters: a created id rule or table-row rule ends the chain before any form
			// attribute rule is tried.
			return CreateElementIdMatchRule(control, provider) || 
                   CreateTableSchemaRowMatchRule(control, provider) || 
			       CreateFormNameMatchRule(control, provider) || 
				   CreateFormActionMatchRule(control, provider) || 
				   CreateFormTargetMatchRule(control, provider) || 
				   CreateFormMethodMatchRule(control, provider);
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// The name rule needs a Name that is not null or only whitespace.
		/// </summary>
		protected virtual bool CreateFormNameMatchRule( IMatchControl control, ITargetProvider provider)
		{
			bool createdRule=false;
			if( HtmlFormElement.Name != null && HtmlFormElement.Name.Trim() != "")
			{
				createdRule = CreateAndValidateMatchRule(typeof(FormNameMatchRule), control, provider);
			}

			return createdRule;
		}

		/// <summary>
		/// Action only needs to be non-null, so an empty action still leads to a rule attempt,
		/// unlike Name and Target, which must be non-blank.
		/// </summary>
		protected virtual bool CreateFormActionMatchRule( IMatchControl control, ITargetProvider provider)
		{
			bool createdRule=false;
			if( HtmlFormElement.Action != null)
			{
				createdRule = CreateAndValidateMatchRule(typeof(FormActionMatchRule), control, provider);
			}

			return createdRule;
		}

		protected virtual bool CreateFormTargetMatchRule( IMatchControl control, ITargetProvider provider)
		{
			bool createdRule=false;
			if( HtmlFormElement.Target != null && HtmlFormElement.Target.Trim() != "")
			{
				createdRule = CreateAndValidateMatchRule(typeof(FormTargetMatchRule), control, provider);
			}

			return createdRule;
		}

		protected virtual bool CreateFormMethodMatchRule( IMatchControl control, ITargetProvider provider)
		{
			bool createdRule=false;
			// A method of FormMethod.Undefined gives no rule and returns false.
			if( HtmlFormElement.Method != FormMethod.Undefined)
			{
				createdRule = CreateAndValidateMatchRule(typeof(FormMethodMatchRule), control, provider);
			}

			return createdRule;
		}		
		#endregion

		#region Private Fields

		/// <summary>
		/// Set by Initialize and read through HtmlFormElement by every naming and rule method.
		/// </summary>
		private HtmlFormElement mHtmlFormElement;
		#endregion
	}

    #pragma warning restore 1591
}
