/*
 * Designer for Siebel navigation elements on the HtmlObjectElementDesigner base. Initialize
 * accepts only an ISiebelNavElement and throws otherwise. Every such element is created as a
 * SiebelNavControl.
 */
using System;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Siebel.Design
{
	public class SiebelNavElementDesigner : HtmlObjectElementDesigner
	{
		public SiebelNavElementDesigner()
		{
			
		}

        #region Properties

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
            // The stored element is exposed through SiebelNavElement.
            mSiebelNavElement = component as ISiebelNavElement;
            if (mSiebelNavElement == null)
            {
                throw new ApplicationException("Component does not implement ISiebelNav.");
            }

            base.Initialize(component);
        }
        
        #endregion

    }
}
