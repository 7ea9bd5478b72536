/*
 * Maps a Windows Forms ToolStripDropDownButton onto the virtual menu bar interface. It derives
 * from the drop-down item translator, so it inherits GetPath, GetChecked and the subscription
 * behaviour from it. It narrows Supports to drop-down buttons and replaces the menu-item type
 * names with menu-bar ones.
 */
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    /// <summary>
    /// Because a ToolStripDropDownButton derives from ToolStripDropDownItem, the same object passes
    /// both this translator's support test and the parent's.
    /// </summary>
    public class ToolStripDropDownButtonTranslator : ToolStripDropDownItemTranslator,
        IVirtualMenuBar
    {
        #region Virtual Object Methods (and others used widely)

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolStripDropDownButtonTranslator"/> class.
        /// </summary>
        /// <param name="virtualBroker">The virtual broker.</param>
        /// <param name="invokeManagementService">The invoke management service.</param>
        public ToolStripDropDownButtonTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
        }

        /// <summary>
        /// Determines whether the specified object is supported.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns>
        /// 	<c>true</c> if the specified object is supported; otherwise, <c>false</c>.
        /// </returns>
        public override bool Supports(object o)
        {
            // Accepts only ToolStripDropDownButton and its subclasses, which is narrower than the
            // parent's ToolStripDropDownItem check.
            if (o == null) return false;

            if (o is ToolStripDropDownButton) return true;
            return false;
        }

        /// <summary>
        /// Virtuals the interface type name.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            if (Supports(o))
            {
                // This override replaces the parent's menu-item interface name, so a drop-down
                // button is presented as a menu bar.
                return "RaltaRix.Virtual.Interfaces.IVirtualMenuBar,RaltaRix.Virtual.Interfaces";
            }
            return string.Empty;
        }

        /// <summary>
        /// Targets the name of the type.
        /// </summary>
        /// <param name="o">The object.</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            if (Supports(o))
            {
                // Names the virtual menu bar target type; other objects get an empty string.
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMenuBar, RaltaRix.Adapters.Virtual";
            }
            return string.Empty;
        }


        #endregion

        #region Class [Public] -- Implementation of IVirtualMenuBar
        public virtual void PerformClick(ref ObjectUri o, string path)
        {
            throw new System.NotImplementedException();
        }

        #endregion

    }
}
