/*
 * Presents a Windows Forms ToolStripDropDownButton as a virtual menu bar instead of a menu item.
 * It inherits path, checked state and event wiring from ToolStripDropDownItemTranslator, and it
 * narrows Supports and the type names so this button type maps to the menu-bar interface and
 * target.
 */
using System;
using System.Windows.Forms;

using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    public class ToolStripDropDownButtonTranslator : ToolStripDropDownItemTranslator, IVirtualMenuBar
    {
        #region Class [Public] -- Constructor

        public ToolStripDropDownButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        #endregion

        #region Class [Public] -- Methods

        /// <summary>
        /// Only ToolStripDropDownButton and its subclasses pass. The base class would accept every
        /// ToolStripDropDownItem, including menu items.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolStripDropDownButton) return true;

            return false;
        }

        /// <summary>
        /// The menu-bar names are returned only when Supports passes; otherwise the result is an
        /// empty string.
        /// </summary>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }
        #endregion

        #region Class [Public] -- Implementation of IVirtualMenuBar
        public virtual void PerformClick(ref ObjectUri o, string path)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
