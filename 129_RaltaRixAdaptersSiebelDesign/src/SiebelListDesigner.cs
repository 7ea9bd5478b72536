/*
 * Designer for Siebel list elements on the HtmlObjectElementDesigner base. Initialize stores the
 * component as an ISiebelListElement or throws. The control created is always SiebelList. Match
 * rules prefer the applet name and fall back to the base rules only when no applet rule is
 * created.
 */
using System;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Siebel.MatchRules;

namespace RaltaRix.Adapters.Siebel.Design
{
	public class SiebelListDesigner : HtmlObjectElementDesigner
	{
		public SiebelListDesigner()
		{

		}

        #region Properties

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
                throw new ApplicationException("Component does not implement ISiebelList.");
            }

            base.Initialize(component);
        }

        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            // When the applet rule fails, created is false, so the result equals the base result.
            bool created = CreateAppletNameMatchRule(control, provider);
            if (!created)
            {
                created |= base.CreateControlMatchRules(control, provider, matchRuleOption);
            }

            return created;

        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Targets that are not ISiebelListElement, or have an empty applet name, get no rule and
        /// return false.
        /// </summary>
        protected virtual bool CreateAppletNameMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool created = false;

            ISiebelListElement element = control.Target as ISiebelListElement;
            if (element != null && !string.IsNullOrEmpty(element.AppletName))
            {
                created = CreateAndValidateMatchRule(typeof(SiebelAppletNameMatchRule), control, provider);
            }

            return created;
        }
        #endregion

    }
}
