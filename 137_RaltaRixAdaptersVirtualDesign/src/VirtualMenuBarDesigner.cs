/*
 * Designer for a virtual menu bar. Initialize keeps the component as a VirtualMenuBar and rejects
 * any other component before the base designer runs, and AddVerbs later reads that stored bar. The
 * "Add Menu Items" verb opens a VirtualMenuItemEditor dialog for the bar. Hit-testing never
 * returns a child designer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.Design.Forms;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualMenuBarDesigner : VirtualControlDesigner
    {
        private VirtualMenuBar mVirtualMenuBar;

        public override void Initialize(IComponent component)
        {
            mVirtualMenuBar = component as VirtualMenuBar;

            if (mVirtualMenuBar == null) throw new Torrovio.Exceptions.BaseApplicationException("Component is not a virtual control.");

            base.Initialize(component);
        }

        public override Type GetControlType()
        {
            return typeof(VirtualControls.VirtualMenuBar);
        }

        protected override IInterrogationTargetDesigner GetChildDesignerAtPoint(Point point)
        {
            return null;
        }

        protected override void AddVerbs(IList<DesignerVerb> verbs)
        {
            try
            {
                base.AddVerbs(verbs);
                // The verb appears only while the bar is visible and already holds at least one
                // item.
                if (mVirtualMenuBar.Visible && mVirtualMenuBar.Items.Length != 0)
                    verbs.Add(new DesignerVerb("Add Menu Items", OnAddMenuItems));
            }
            catch (Exception ex)
            {
                // Any exception is traced and published rather than rethrown, so verbs added
                // before the failure are still shown.
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, "VirtualMenuBarDesigner.AddVerbs: Ignoring the following exception that occurred while adding verbs.");
                Diagnostic.PublishException(ex, null);
            }
        }


        private void OnAddMenuItems(object sender, EventArgs e)
        {
            var editor = new VirtualMenuItemEditor(mVirtualMenuBar);
            InterrogationUIService.ShowDialog(editor);
        }

    }
}
