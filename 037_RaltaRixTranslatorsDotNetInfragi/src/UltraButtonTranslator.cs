/*
 * Recognises Infragistics UltraButton controls by type name and maps them to the virtual button
 * interface name and the virtual button target type name.
 */
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using Translators.DotNet.Common;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.WindowsForms;
using Torrovio.Interop;

namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	/// <summary>
	/// UltraButton translator
	/// </summary>
	public class UltraButtonTranslator : BaseControlTranslator, IVirtualButton
	{
		#region Fields

		/// <summary>
		/// This name is compared as a string against o's type through Utilities.IsSubclassOf, so
		/// the translator never references the control type directly.
		/// </summary>
		private const string ULTRA_BUTTON = "Infragistics.Win.Misc.UltraButton";

		#endregion

		#region Overrides

		public UltraButtonTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{}


		/// <summary>
		/// Expects a non-null o, because o.GetType() is called directly. On a match, it traces the
		/// type and its module name.
		/// </summary>
		public override bool Supports(object o)
		{
			if (Utilities.IsSubclassOf(o.GetType(), ULTRA_BUTTON))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "UltraButtonTranslator.Supports: {0} in {1}", o.GetType(), o.GetType().Module.Name);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Both name methods run Supports again. For a match they return an assembly-qualified type
		/// name string, and otherwise an empty string.
		/// </summary>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Virtual.Interfaces.IVirtualButton,RaltaRix.Virtual.Interfaces";
			}

			return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
			{
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";
			}

			return string.Empty;
		}

		#endregion
	}
}
