using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	public class InfragisticsTranslatorBase : BaseControlTranslator
	{
		private static UltraPopupTranslator _popupTranslator;
		private static ObjectUri _popupUri;

		protected InfragisticsTranslatorBase(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
		{
		}

		public static void AddContextMenuBar(UltraPopupTranslator popupTranslator, ObjectUri uri)
		{
			_popupTranslator = popupTranslator;
			_popupUri = uri;
		}

		protected static void ClickContextMenu(string menuItem)
		{
			if (_popupTranslator == null)
			{
				ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Debug, "InfragisticsTranslatorBase.ClickContextMenu: PopupTranslator null");
				return;
			}
			ScoutInterop.Trace(TraceSource.RaltaRix, TraceLevel.Verbose, "InfragisticsTranslatorBase.ClickContextMenu: Found PopupTranslator");
			_popupTranslator.PerformClick(ref _popupUri, menuItem);

		}
	}
}
