/*
 * Groups the grid, MDI tab panel and tree view translators behind one entry point: Supports asks
 * each in turn, and GetTranslator returns the first one that accepts the object. All three are
 * built once here and share the broker and invoke service passed to this constructor.
 */
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.Syncfusion
{
	public class SyncfusionTranslator : CVirtualTranslator
	{
		private GridControlBaseTranslator mGridControlBaseTranslator;
		private MDITabPanelTranslator mMDITabPanelTranslator;
		private TreeViewAdvTranslator mTreeViewAdvTranslator;

		public SyncfusionTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
		{
			mGridControlBaseTranslator = new GridControlBaseTranslator(virtualBroker, invokeManagementService);
			mMDITabPanelTranslator = new MDITabPanelTranslator(virtualBroker, invokeManagementService);
			mTreeViewAdvTranslator = new TreeViewAdvTranslator(virtualBroker, invokeManagementService);
		}
		
		/// <summary>
		/// The order only matters if two translators accept the same object: the grid translator is
		/// asked first, then the tab panel, then the tree view.
		/// </summary>
		public override bool Supports(object o)
		{
			if (mGridControlBaseTranslator.Supports(o))
				return true;
			
			if (mMDITabPanelTranslator.Supports(o))
				return true;

			if (mTreeViewAdvTranslator.Supports(o))
				return true;
					
			return false;
		}

		/// <summary>
		/// Checks in the same order as Supports so the two always agree; null means none of the
		/// three handles o.
		/// </summary>
		public override CVirtualControlTranslator GetTranslator(object o)
		{
			if (mGridControlBaseTranslator.Supports(o))
				return mGridControlBaseTranslator;
			if(mMDITabPanelTranslator.Supports(o))
				return mMDITabPanelTranslator;
			if(mTreeViewAdvTranslator.Supports(o))
				return mTreeViewAdvTranslator;
			
			return null;
		}
	}
}
