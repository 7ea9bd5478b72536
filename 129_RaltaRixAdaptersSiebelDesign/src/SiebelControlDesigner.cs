/*
 * Designer for Siebel controls on the HtmlObjectElementDesigner base. Initialize stores the
 * component as an ISiebelControl and rejects anything else, and GetControlType then reads its
 * ControlType to choose the adapter control class. CreateControlMatchRules prefers a match rule on
 * the Siebel control name and asks the base for rules only when that rule is not created.
 */
using System;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Siebel.MatchRules;

namespace RaltaRix.Adapters.Siebel.Design
{
    public class SiebelControlDesigner : HtmlObjectElementDesigner
    {
        public SiebelControlDesigner()
        {

        }

        #region Properties

        /// <summary>
        /// Set only by Initialize; GetControlType dereferences it without a null check.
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
            // Several Siebel types share one class: Combo and Select give SiebelComboBox, the
            // three date kinds give SiebelDateTimePicker, and Text and Textarea give
            // SiebelTextBox. Any value not listed throws.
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
                case SiebelControlType.Radio:
                    return typeof(SiebelRadioButton);
                case SiebelControlType.Text:
                case SiebelControlType.Textarea:
                    return typeof(SiebelTextBox);
                default:
                    throw new ApplicationException("Siebel control type is not recognized.");
            }
        }

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            mSiebelControlElement = component as ISiebelControl;
            if (mSiebelControlElement == null)
            {
                throw new ApplicationException("Component does not implement ISiebelControl.");
            }

            base.Initialize(component);
        }

        /// <summary>
        /// created is false whenever the base is called, so the result there is exactly what the
        /// base returns.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            bool created = CreateControlNameMatchRule(control, provider);
            if (!created)
            {
                created |= base.CreateControlMatchRules(control, provider, matchRuleOption);
            }

            return created;

        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Reads control.Target; a null or empty ControlName, or a target that is not an
        /// ISiebelControlElement, returns false without attempting a rule.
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
        #endregion

    }
}
