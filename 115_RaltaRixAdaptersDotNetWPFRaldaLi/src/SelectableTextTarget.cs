/*
 * Target half of the selectable text adapter. Initialize stores the virtual control found among
 * the supplied objects, and ToolTipText forwards every read and write to that control together
 * with mObjectId.
 */
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.DotNet.WPF.RaldaLin.Interfaces;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.DotNet.WPF.RaldaLin
{
    [Designer("RaltaRix.Adapters.DotNet.WPF.RaldaLin.Design.SelectableTextDesigner,RaltaRix.Adapters.DotNet.WPF.RaldaLin.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SelectableTextTarget : TextBox, ISelectableTextTarget
    {
        protected ISelectableText mSelectableControl;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, Adapters.Virtual.IVirtualControlContainer container)
        {
            base.Initialize(uri, virtualControls, container);
            // Assigned only after base initialization, so the ToolTipText accessors have no
            // control to call until Initialize has run.
            mSelectableControl = (ISelectableText)VirtualControl.GetIVirtualControl(virtualControls);
        }

        /// <summary>
        /// ReadOnly(true) marks the property read-only in a property grid, while code can still use
        /// the setter.
        /// </summary>
        [Description("Text from Tooltip"), ReadOnly(true)]
        public string ToolTipText
        {
            get
            {
                return mSelectableControl.GetToolTipText(ref mObjectId);
            }
            set
            {
                // Both the id and the new value are passed by ref, so the callee may reassign
                // either one.
                mSelectableControl.SetToolTipText(ref mObjectId, ref value);
            }
        }
    }
}
