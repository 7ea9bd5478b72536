/*
 * Recognizes UltraGridBagLayoutPanel objects and maps them to the assembly-qualified names of a
 * virtual panel interface and its target type. Both name methods call Supports first and return an
 * empty string when it fails, so callers get a type name only for matching objects.
 */
using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using System;
using Translators.DotNet.Common;


namespace RaltaRix.Translators.DotNet.Infragistics
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class UltraGridBagLayoutPanelTranslator : BaseControlTranslator, IVirtualPanel
	{
		public UltraGridBagLayoutPanelTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService)
		{
		}

		public override bool Supports(object o)
		{
			if (o == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraGridBagLayoutPanelTranslator.Supports: o is null");
				return false;
			}

			Type oType = o.GetType();
			// The match is made against the full type name given as a string, and the method's
			// name suggests derived panel types also match.
			if (Utilities.IsSubclassOf(o.GetType(), "Infragistics.Win.Misc.UltraGridBagLayoutPanel"))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraGridBagLayoutPanelTranslator.Supports: {0} in {1}",
				new object[] { oType, oType.Module.Name });
				return true;
			}
			return false;

		}

		public override string VirtualInterfaceTypeName(object o)
		{
			// Null input fails Supports, which logs a verbose trace and yields an empty name here.
			if (Supports(o))
				return "RaltaRix.Virtual.Interfaces.IVirtualPanel,RaltaRix.Virtual.Interfaces";
			else
				return string.Empty;
		}

		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualPanel, RaltaRix.Adapters.Virtual";
			else
				return string.Empty;
		}
	}
}
