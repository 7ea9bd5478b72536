/*
 * Acts as a single translator for a family of Infragistics controls by passing each query to one
 * sub-translator per control kind. The constructor builds every sub-translator with the same
 * broker and invoke management service. Supports asks each sub-translator in turn and answers true
 * on the first match. GetTranslator runs a similar scan and returns the matching sub-translator,
 * or null. When Supports matches through the popup translator, it also records that popup in the
 * static state of InfragisticsTranslatorBase, which ClickContextMenu later reads.
 */
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	public class InfragisticsTranslator : CVirtualTranslator
	{
		/// <summary>
		/// One sub-translator per control kind, each created once in the constructor and reused for
		/// every queried object. The shown code never reassigns them, so Supports and GetTranslator
		/// call them without null checks.
		/// </summary>
		protected UltraButtonTranslator mUltraButtonTranslator;
		protected UltraCalendarComboTranslator mUltraCalendarComboTranslator;
		protected UltraCheckEditorTranslator mUltraCheckEditorTranslator;
		protected UltraColorPaletteTranslator mUltraColorPaletteTranslator;
		protected UltraComboEditorTranslator mUltraComboEditorTranslator;
		protected UltraExplorerBarTranslator mUltraExplorerBarTranslator;
		protected UltraGaugeTranslator mUltraGaugeTranslator;
		protected UltraGridBagLayoutPanelTranslator mUltraGridBagLayoutPanelTranslator;
		protected UltraListViewTranslator mUltraListViewTranslator;
		protected UltraNumericEditorTranslator mUltraNumericEditorTranslator;
		protected UltraPopupTranslator mUltraPopupTranslator;
		protected UltraRadioButtonTranslator mUltraRadioButtonTranslator;
		protected UltraTabControlTranslator mUltraTabControlTranslator;
		protected UltraTextEditorTranslator mUltraTextEditorTranslator;
		protected UltraToolbarsTranslator mUltraToolbarsTranslator;
		protected UltraTreeTranslator mUltraTreeTranslator;
		protected UltraWinDockTranslator mUltraWinDockTranslator;
		protected UltraWinGridTranslator mUltraWinGridTranslator;
		protected UltraZoomPanelTranslator mUltraZoomPanelTranslator;

		/// <summary>
		/// Both arguments go unchanged to the base class and to every sub-translator, so all of
		/// them resolve objects through the same broker.
		/// </summary>
		public InfragisticsTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
			mUltraButtonTranslator = new UltraButtonTranslator(virtualBroker, invokeManagementService);
			mUltraCalendarComboTranslator = new UltraCalendarComboTranslator(virtualBroker, invokeManagementService);
			mUltraCheckEditorTranslator = new UltraCheckEditorTranslator(virtualBroker, invokeManagementService);
			mUltraColorPaletteTranslator = new UltraColorPaletteTranslator(virtualBroker, invokeManagementService);
			mUltraComboEditorTranslator = new UltraComboEditorTranslator(virtualBroker, invokeManagementService);
			mUltraExplorerBarTranslator = new UltraExplorerBarTranslator(virtualBroker, invokeManagementService);
			mUltraGaugeTranslator = new UltraGaugeTranslator(virtualBroker, invokeManagementService);
			mUltraGridBagLayoutPanelTranslator = new UltraGridBagLayoutPanelTranslator(virtualBroker, invokeManagementService);
			mUltraListViewTranslator = new UltraListViewTranslator(virtualBroker, invokeManagementService);
			mUltraNumericEditorTranslator = new UltraNumericEditorTranslator(virtualBroker, invokeManagementService);
			mUltraPopupTranslator = new UltraPopupTranslator(virtualBroker, invokeManagementService);
			mUltraRadioButtonTranslator = new UltraRadioButtonTranslator(virtualBroker, invokeManagementService);
			mUltraTabControlTranslator = new UltraTabControlTranslator(virtualBroker, invokeManagementService);
			mUltraTextEditorTranslator = new UltraTextEditorTranslator(virtualBroker, invokeManagementService);
			mUltraToolbarsTranslator = new UltraToolbarsTranslator(virtualBroker, invokeManagementService);
			mUltraTreeTranslator = new UltraTreeTranslator(virtualBroker, invokeManagementService);
			mUltraWinDockTranslator = new UltraWinDockTranslator(virtualBroker, invokeManagementService);
			mUltraWinGridTranslator = new UltraWinGridTranslator(virtualBroker, invokeManagementService);
			mUltraZoomPanelTranslator = new UltraZoomPanelTranslator(virtualBroker, invokeManagementService);
		}

		#region Overrides

		/// <summary>
		/// Returns true as soon as one sub-translator claims o, and later ones are not asked. The
		/// popup translator is checked last here, so the popup registration below only runs for
		/// objects that no other sub-translator claims.
		/// </summary>
		public override bool Supports(object o)
		{
			if (mUltraButtonTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraCalendarComboTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraCheckEditorTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraColorPaletteTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraComboEditorTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraExplorerBarTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraGaugeTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraGridBagLayoutPanelTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraListViewTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraNumericEditorTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraRadioButtonTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraTabControlTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraTextEditorTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraToolbarsTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraTreeTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraWinDockTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraWinGridTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraZoomPanelTranslator.Supports(o))
			{
				return true;
			}

			if (mUltraPopupTranslator.Supports(o))
			{
				// The popup's broker id is wrapped in an ObjectUri so it can be stored and later
				// passed by reference to PerformClick.
				var objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri( mUltraPopupTranslator.Broker.GetIdFromObject(o));
				// Overwrites the single static popup slot, so only the most recently supported
				// popup is remembered and a later ClickContextMenu acts on that one.
				InfragisticsTranslatorBase.AddContextMenuBar(mUltraPopupTranslator, objectUri);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Scans the sub-translators in a fixed order and returns the first that supports o. Unlike
		/// Supports, it records nothing and returns null when none match.
		/// </summary>
		public override CVirtualControlTranslator GetTranslator(object o)
		{
			if (mUltraButtonTranslator.Supports(o))
			{
				return mUltraButtonTranslator;
			}

			if (mUltraCalendarComboTranslator.Supports(o))
			{
				return mUltraCalendarComboTranslator;
			}

			if (mUltraCheckEditorTranslator.Supports(o))
			{
				return mUltraCheckEditorTranslator;
			}

			if (mUltraColorPaletteTranslator.Supports(o))
			{
				return mUltraColorPaletteTranslator;
			}

			if (mUltraComboEditorTranslator.Supports(o))
			{
				return mUltraComboEditorTranslator;
			}

			if (mUltraExplorerBarTranslator.Supports(o))
			{
				return mUltraExplorerBarTranslator;
			}

			if (mUltraGaugeTranslator.Supports(o))
			{
				return mUltraGaugeTranslator;
			}

			if (mUltraGridBagLayoutPanelTranslator.Supports(o))
			{
				return mUltraGridBagLayoutPanelTranslator;
			}

			if (mUltraListViewTranslator.Supports(o))
			{
				return mUltraListViewTranslator;
			}

			if (mUltraNumericEditorTranslator.Supports(o))
			{
				return mUltraNumericEditorTranslator;
			}

			// Here the popup translator is tried before the radio button translator and those
			// after it, whereas Supports tries it last. For an object claimed both by the popup
			// translator and by one of those later translators, this method returns the popup
			// translator.
			if (mUltraPopupTranslator.Supports(o))
			{
				return mUltraPopupTranslator;
			}

			if (mUltraRadioButtonTranslator.Supports(o))
			{
				return mUltraRadioButtonTranslator;
			}

			if (mUltraTabControlTranslator.Supports(o))
			{
				return mUltraTabControlTranslator;
			}

			if (mUltraTextEditorTranslator.Supports(o))
			{
				return mUltraTextEditorTranslator;
			}

			if (mUltraToolbarsTranslator.Supports(o))
			{
				return mUltraToolbarsTranslator;
			}

			if (mUltraTreeTranslator.Supports(o))
			{
				return mUltraTreeTranslator;
			}

			if (mUltraWinDockTranslator.Supports(o))
			{
				return mUltraWinDockTranslator;
			}

			if (mUltraWinGridTranslator.Supports(o))
			{
				return mUltraWinGridTranslator;
			}

			if (mUltraZoomPanelTranslator.Supports(o))
			{
				return mUltraZoomPanelTranslator;
			}

			// A null result means no sub-translator matched o.
			return null;

		}

		#endregion
	}
}
