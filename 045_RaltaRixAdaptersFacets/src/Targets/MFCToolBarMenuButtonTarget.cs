/*
 * Button target that forwards top-level menu item clicks to a virtual menu-button interface.
 * Initialize fetches that interface from the virtual controls before the base initialization runs.
 * Later calls pass the object id by reference.
 */
using System.ComponentModel;
using RaltaRix.Adapters.Facets.Interfaces;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Facets.Targets
{
    [Designer("RaltaRix.Adapters.Facets.Design.MFCToolBarMenuButtonDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class MFCToolBarMenuButtonTarget : VirtualButton, IMFCToolBarMenuButtonTarget
    {
        private IVirtualMFCToolBarMenuButton mMFCToolBarMenuButton;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            Diagnostic.TraceInfo("MFCToolBarMenuButtonTarget.Initialize: " + uri);
            // Stores the virtual interface before base.Initialize runs; PerformClickTopLevelItem
            // depends on this field being set.
            mMFCToolBarMenuButton = (IVirtualMFCToolBarMenuButton)VirtualControl.GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        public void PerformClickTopLevelItem(int itemIndex)
        {
            Diagnostic.TraceInfo($"MFCToolBarMenuButtonTarget.PerformClickTopLevelItem: {Uri}, itemIndex:{itemIndex}");
            // The item index is passed unchanged to the virtual interface.
            mMFCToolBarMenuButton.PerformClickTopLevelItem(ref mObjectId, itemIndex);
        }
    }
}
