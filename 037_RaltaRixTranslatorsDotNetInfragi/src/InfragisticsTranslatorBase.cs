/*
 * Holds one shared popup translator and its object URI in static fields, so every Infragistics
 * control translator can click a context menu item. InfragisticsTranslator.Supports fills them
 * through AddContextMenuBar, and ClickContextMenu uses them.
 */
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class InfragisticsTranslatorBase : BaseControlTranslator
	{
		/// <summary>
		/// These fields are static, so they are shared by all instances and subclasses, and both
		/// stay null until AddContextMenuBar runs.
		/// </summary>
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
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "InfragisticsTranslatorBase.ClickContextMenu: PopupTranslator null");
				return;
			}
			ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "InfragisticsTranslatorBase.ClickContextMenu: Found PopupTranslator");
			// The stored URI is passed by ref, so any change PerformClick makes to it stays in the
			// static field for later clicks.
			_popupTranslator.PerformClick(ref _popupUri, menuItem);

		}
	}
}
