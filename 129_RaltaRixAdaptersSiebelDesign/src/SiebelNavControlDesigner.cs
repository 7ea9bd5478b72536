/*
 * Designer for a SiebelNavControl that offers an "Add Nav Item" verb. The verb opens the shared
 * AddNavigationItemsForm for this control, where navigations are captured as new nav items.
 */
using System;
using System.ComponentModel.Design;
using System.Collections.Generic;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;

namespace RaltaRix.Adapters.Siebel.Design
{
    public class SiebelNavControlDesigner : ControlDesigner
    {
        public SiebelNavControlDesigner()
        {
            
        }


        #region TargetDesigner Overrides

        public override void Initialize(System.ComponentModel.IComponent component)
        {
            mControl = component as SiebelNavControl;
            if (mControl == null)
            {
                throw new ApplicationException("Component is not a SiebelNavControl.");
            }

            base.Initialize(component);
                        
        }

        /// <summary>
        /// The verb is offered only while the control has a SiebelNavElement;
        /// AddNavigationItemsForm.Initialize throws ArgumentException without one.
        /// </summary>
        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            base.AddVerbs(verbs);

            if (mControl.SiebelNavElement != null)
            {
                verbs.Add(new DesignerVerb("Add Nav Item", OnAddNavItem));
            }
        }

        #endregion

        #region Verb Implementations

        private void OnAddNavItem(object sender, EventArgs args)
        {
            // InitializeForm does nothing if a form instance already exists, so repeated clicks do
            // not open a second window.
            AddNavigationItemsForm.InitializeForm(mControl);
        }


        #endregion

        #region Fields

        private SiebelNavControl mControl;

        #endregion

    }
}
