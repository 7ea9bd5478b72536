/*
 * Exposes an SWT ExpandBar as a target. Item queries and expand or collapse actions are forwarded
 * to the matching virtual control. Initialize takes the first IVirtualExpandBar from the supplied
 * controls and throws before base initialization if none is found. Items are addressed by index,
 * and each call passes mObjectId by reference.
 */
using System;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Java.Interfaces;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Java.Targets
{
    [Designer("RaltaRix.Adapters.Java.Design.JavaSWTExpandBarDesigner,RaltaRix.Adapters.Java.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(System.Windows.Forms.TreeView))]
    public class JavaSWTExpandBarTarget : VirtualControl, IJavaSWTExpandBarTarget
    {
        /// <summary>
        /// The remote expand bar; it is set once in Initialize and used by every member.
        /// </summary>
        protected IVirtualExpandBar mExpandBar;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            foreach (object iv in virtualControls)
            {
                if (iv is IVirtualExpandBar)
                {
                    mExpandBar = (IVirtualExpandBar)iv;
                    break;
                }
            }
            if (mExpandBar == null)
            {
                throw new Exception("JavaSWT ExpandBar control not found");
            }
            base.Initialize(uri, virtualControls, container);
        }

        public string[] Items
        {
            get
            {
                // Read from the remote control on each access; nothing is cached here.
                return mExpandBar.GetChildren(ref mObjectId);
            }
        }

        public void CollapseItem(int index)
        {
            // The index is passed through unchecked, so range handling rests with the remote
            // control.
            mExpandBar.CollapseItem(ref mObjectId, index);
        }

        public void ExpandItem(int index)
        {
            mExpandBar.ExpandItem(ref mObjectId, index);
        }

        public string GetItemText(int index)
        {
            return mExpandBar.GetItemText(ref mObjectId, index);
        }

        public bool IsItemExpanded(int index)
        {
            // Reports the remote state at the time of the call.
            return mExpandBar.IsItemExpanded(ref mObjectId, index);
        }
    }
}
