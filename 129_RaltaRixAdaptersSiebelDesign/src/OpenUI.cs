/*
 * Four designers for Siebel Open UI targets, all built on HtmlElementDesigner. Each Initialize
 * casts the component to the Siebel interface or class it expects, stores it in a field, and
 * throws ApplicationException on mismatch before calling the base Initialize. The other overrides
 * read that field, so Initialize must run before them. GetControlType chooses the adapter control
 * class to create for the target. GetParentTarget returns the Siebel view when the target is the
 * Open UI type that has one, and otherwise the element's document. CreateControlMatchRules tries
 * Siebel-specific rules first and falls back to the base rules.
 */
using System;
using System.ComponentModel;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Siebel.MatchRules;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;


namespace RaltaRix.Adapters.Siebel.Design
{
	//--------------------------------------------------------
	//Siebel OpenUI Control
	//--------------------------------------------------------
    internal class SiebelOpenUIControlDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {
        public SiebelOpenUIControlDesigner()
        {
        }

        #region Properties

        /// <summary>
        /// Set only by Initialize; the overrides below dereference it without a null check.
        /// </summary>
        private ISiebelControl mSiebelControlElement;
        public ISiebelControl SiebelControlElement
        {
            get { return mSiebelControlElement; }
        }

        #endregion

        #region TargetDesigner Overrides

        public override Type GetControlType()
        {
            // Combo and Select both map to SiebelComboBox, and datetime, Date and Utcdatetime all
            // map to SiebelDateTimePicker; any value not listed reaches the default branch and
            // throws.
            switch (SiebelControlElement.ControlType)
            {
                case SiebelControlType.Checkbox:
                    return typeof(SiebelCheckBox);
                case SiebelControlType.Combo:
                case SiebelControlType.Select:
                    return typeof(SiebelComboBox);
                case SiebelControlType.Currency:
                    return typeof(SiebelCurrencyControl);
                case SiebelControlType.datetime:
                case SiebelControlType.Date:
                case SiebelControlType.Utcdatetime:
                    return typeof(SiebelDateTimePicker);
                case SiebelControlType.Mvg:
                    return typeof(SiebelMultiValueControl);
                case SiebelControlType.Number:
                    return typeof(SiebelNumericControl);
                case SiebelControlType.Picklist:
                    return typeof(SiebelPickList);
                case SiebelControlType.Text:
                case SiebelControlType.Textarea:
                    return typeof(SiebelTextBox);
                default:
                    throw new ApplicationException("Siebel control type is not recognized.");
            }
        }

        protected override string CreateUniqueName()
        {
            // The Siebel control name is the base for the generated component name.
            return CreateUniqueName(SiebelControlElement.ControlName);
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // A component that is not an ISiebelControl is rejected here, so the null field is
            // never reached by the later overrides.
            mSiebelControlElement = component as ISiebelControl;
            if (mSiebelControlElement == null)
            {
                throw new ApplicationException("Component does not implement ISiebelControl.");
            }

            base.Initialize(component);

        }

        /// <summary>
        /// Reads the stored element, not the control argument; only a SiebelOpenUIControlTarget
        /// carries a View, and any other ISiebelControl gets the HTML document as parent.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            // Return the Siebel View if available.
            SiebelOpenUIControlTarget siebelUIControl = SiebelControlElement as SiebelOpenUIControlTarget;
            if (siebelUIControl != null)
            {
                return siebelUIControl.View;
            }

            return base.Element.Document;
        }

        /// <summary>
        /// Rules are tried in a fixed order and the first success returns true: control name, then
        /// applet name, then the base rules. For a target with a non-empty ControlName whose name
        /// rule validates, the applet rule is never attempted.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            if (CreateControlNameMatchRule(control, provider))
            {
                return true;
            }

            if (CreateControlAppletNameMatchRule(control, provider))
            {
                return true;
            }

            return base.CreateControlMatchRules(control, provider, matchRuleOption);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Reads control.Target rather than the stored element. When the target is not an
        /// ISiebelControlElement or its ControlName is null or empty, no rule is attempted and
        /// false is returned.
        /// </summary>
        protected virtual bool CreateControlNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool created = false;

            ISiebelControlElement element = control.Target as ISiebelControlElement;
            if (element != null && !string.IsNullOrEmpty(element.ControlName))
            {
                created = CreateAndValidateMatchRule(typeof(SiebelControlNameMatchRule), control, provider);
            }

            return created;
        }

        /// <summary>
        /// Only a SiebelOpenUIControlTarget with a non-empty AppletName gets an applet match rule;
        /// every other case returns false.
        /// </summary>
        protected virtual bool CreateControlAppletNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool created = false;

            SiebelOpenUIControlTarget element = control.Target as SiebelOpenUIControlTarget;
            if (element != null && !string.IsNullOrEmpty(element.AppletName))
            {
                created = CreateAndValidateMatchRule(typeof(SiebelOpenUIControlAppletMatchRule), control, provider);
            }

            return created;
        }

        #endregion

    }

	//--------------------------------------------------------
	//Siebel OpenUI List
	//--------------------------------------------------------
	internal class SiebelOpenUIListDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
	{
        public SiebelOpenUIListDesigner()
		{
			
		}


        #region Properties

        /// <summary>
        /// Set only by Initialize; GetParentTarget and CreateUniqueName read it without a null
        /// check.
        /// </summary>
        private ISiebelListElement mSiebelListElement;
        public ISiebelListElement SiebelListElement
        {
            get { return mSiebelListElement; }
        }

        #endregion

        #region TargetDesigner Overrides

        public override Type GetControlType()
        {
            return typeof(SiebelList);
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            mSiebelListElement = component as ISiebelListElement;
            if (mSiebelListElement == null)
            {
                throw new ApplicationException("Component does not implement ISiebelListElement");
            }

            base.Initialize(component);
        }

        /// <summary>
        /// A SiebelOpenUIListTarget is scoped to its Siebel view; any other list element falls back
        /// to the HTML document.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            // Return the Siebel View if available.
            SiebelOpenUIListTarget siebelList = mSiebelListElement as SiebelOpenUIListTarget;
            if (siebelList != null)
            {
                return siebelList.View;
            }

            return base.Element.Document;
        }

        protected override string CreateUniqueName()
        {
            // The applet name is the base for the generated component name.
            return CreateUniqueName(SiebelListElement.AppletName);
        }

        /// <summary>
        /// The applet name rule wins when it succeeds; only on failure are the base rules tried.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            if (CreateControlAppletNameMatchRule(control, provider))
            {
                return true;
            }

            return base.CreateControlMatchRules(control, provider, matchRuleOption);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Reads control.Target; an empty or null AppletName, or a target of another type, yields
        /// false without creating a rule.
        /// </summary>
        protected virtual bool CreateControlAppletNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool created = false;

            SiebelOpenUIListTarget element = control.Target as SiebelOpenUIListTarget;
            if (element != null && !string.IsNullOrEmpty(element.AppletName))
            {
                created = CreateAndValidateMatchRule(typeof(SiebelAppletNameMatchRule), control, provider);
            }

            return created;
        }
        #endregion

    }
    
    //--------------------------------------------------------
    //Siebel OpenUI Nav Control
    //--------------------------------------------------------
    public class SiebelOpenUINavControlDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {
        public SiebelOpenUINavControlDesigner()
        {

        }

        #region Properties

        /// <summary>
        /// Set only by Initialize; GetParentTarget and CreateUniqueName read it.
        /// </summary>
        private ISiebelNavElement mSiebelNavElement;
        public ISiebelNavElement SiebelNavElement
        {
            get { return mSiebelNavElement; }
        }

        #endregion

        #region TargetDesigner Overrides

        public override Type GetControlType()
        {
            return typeof(SiebelNavControl);
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            mSiebelNavElement = component as ISiebelNavElement;
            if (mSiebelNavElement == null)
            {
                throw new ApplicationException("Component does not implement ISiebelNavElement");
            }

            base.Initialize(component);
        }

        /// <summary>
        /// Only nav targets flagged as view children are parented to the view; others, including
        /// non-Open UI nav elements, use the HTML document.
        /// </summary>
        protected override ITarget GetParentTarget(IControl control)
        {
            // Children of a view are scoped to the Siebel View.
            SiebelOpenUINavTarget element = mSiebelNavElement as SiebelOpenUINavTarget;
            if (element != null && element.IsViewChild)
            {
                return element.View;
            }

            return base.Element.Document;
        }

        /// <summary>
        /// The checks are ordered, so Tab style wins over IsViewChild: a Tab-style view child
        /// becomes "navSelect", a non-Tab view child "navDetail", and everything else "navScreen".
        /// </summary>
        protected override string CreateUniqueName()
        {
            string uniqueName = null;

            SiebelOpenUINavTarget element = SiebelNavElement as SiebelOpenUINavTarget;
            if (element.NavStyle == SiebelNavStyle.Tab)
            {
                uniqueName = "navSelect";
            }
            else if (element.IsViewChild)
            {
                uniqueName = "navDetail";
            }
            else
            {
                uniqueName = "navScreen";
            }

            return CreateUniqueName(uniqueName);
        }

        #endregion
    }


	//--------------------------------------------------------
	//Siebel OpenUI View Control
	//--------------------------------------------------------
    internal class SiebelOpenUIViewDesigner : RaltaRix.Adapters.Web.Design.HtmlElementDesigner
    {
        public SiebelOpenUIViewDesigner()
        {
        }

        #region TargetDesigner Overrides

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // Unlike the other designers here, this one requires the concrete
            // SiebelOpenUIViewTarget class, not an interface.
            mView = component as SiebelOpenUIViewTarget;
            if (mView == null)
            {
                throw new ApplicationException("Component is not SiebelOpenUIViewTarget.");
            }

            base.Initialize(component);
        }

        public override Type GetControlType()
        {
            return typeof(SiebelOpenUIViewControl);
        }

        protected override string CreateUniqueName()
        {
            // The view's Siebel name is the base for the generated component name.
            return CreateUniqueName(mView.GetSiebelName());
        }

        /// <summary>
        /// When the view has a non-empty Siebel name, both the title and the name rules are
        /// attempted, since they are separate statements with no early return; the result is true
        /// if either succeeded. If the title rule fails and the name rule succeeds, the result is
        /// true. There is no fallback to the base rules, so a nameless view returns false.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            bool created = false;
            SiebelOpenUIViewTarget element = control.Target as SiebelOpenUIViewTarget;
            if (element != null)
            {
                string name = element.GetSiebelName();
                if (!string.IsNullOrEmpty(name))
                {
                    created = CreateAndValidateMatchRule(typeof(SiebelOpenUITitleMatchRule), control, provider);
                    created |= CreateAndValidateMatchRule(typeof(SiebelOpenUINameMatchRule), control, provider);
                }
            }

            return created;
        }

        #endregion

        #region Fields

        private SiebelOpenUIViewTarget mView;

        #endregion


    }
}
