/*
 * Exposes a Windows Forms MdiClient, the area that hosts MDI child forms, as an IVirtualMdiClient
 * whose only operations arrange those child forms. The three public layout calls all pass to
 * SetMdiLayout with the matching MdiLayout value.
 */
namespace RaltaRix.Translators.DotNet.WindowsForms 
{
	using System;
	using System.Windows.Forms;

	using Torrovio.Remoting;
	using RaltaRix.Virtual.Interfaces;
	using RaltaRix.Translators.DotNet.Virtual;

	public class MdiClientTranslator : BaseControlTranslator, IVirtualMdiClient
	{
        #region operations

        public MdiClientTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }

        public override String VirtualInterfaceTypeName(object o)
        {
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualMdiClient,RaltaRix.Virtual.Interfaces";
			

			return String.Empty;
		}

		public override String TargetTypeName(Object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualMdiClient, RaltaRix.Adapters.Virtual";			

			return String.Empty;
		}

		/// <summary>
		/// Accepts MdiClient and its subclasses. Null returns false before the type test.
		/// </summary>
		public override Boolean Supports(Object o)
		{
			if (o == null)
				return false;
			
			if (o is MdiClient)
				return true;
			
			return false;
		}

        #endregion
        #region methods

        public void TileChildrenHorizontally(ref ObjectUri o)
        {
            SetMdiLayout(ref o, MdiLayout.TileHorizontal);
        }

        public void TileChildrenVertically(ref ObjectUri o)
        {
            SetMdiLayout(ref o, MdiLayout.TileVertical);
        }

        public void CascadeChildren(ref ObjectUri o)
        {
            SetMdiLayout(ref o, MdiLayout.Cascade);
        }

        /// <summary>
        /// Resolves the Id through the broker and calls LayoutMdi. An Id that does not resolve to
        /// an MdiClient does nothing and reports no error.
        /// </summary>
        private void SetMdiLayout(ref ObjectUri o, MdiLayout mdiLayout)
        {
            MdiClient target = Broker.GetObjectFromId(o.Id) as MdiClient;
            if (target != null)
                target.LayoutMdi(mdiLayout);
        }

        #endregion
    }
}
