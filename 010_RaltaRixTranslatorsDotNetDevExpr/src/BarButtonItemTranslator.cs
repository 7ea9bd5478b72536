/*
 * Exposes a DevExpress bar button item through the virtual button interface and clicks it by
 * reflection. Supports accepts an object only when its full type name matches exactly, and
 * VirtualInterfaceTypeName and TargetTypeName use that check, returning empty strings for any
 * other object. PerformClick resolves the ObjectUri id to the live item through the broker in
 * VerifyButtonItem, then calls the item's own parameterless PerformClick method.
 */
using System;
using System.Reflection;
using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;

using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.DevExpress
{
	using TraceLevel = Torrovio.Interop.TraceLevel;
	public class BarButtonItemTranslator : BarItemTranslator, IVirtualButton
	{
		#region Consts
		/// <summary>
		/// Bar Button Item class
		/// </summary>
		public const string BAR_BUTTON_ITEM_CLASS = "DevExpress.XtraBars.BarButtonItem";
		private const string TRANSLATOR = "BarButtonItemTranslator";
		private const string LOG_MESSAGE_FAILED_TO_GET = "BarButtonItemTranslator.{0}: Failed to get {1}";
		#endregion // Consts

		public BarButtonItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
			: base(virtualBroker, invokeManagementService) { }

		/// <summary>
		/// Determines whether the translator supports all methods contained by the object.
		/// </summary>
		/// <param name="o">The object to check.</param>
		/// <returns><see cref="bool" /> indicates whether the translator supports the given object.</returns>
		public override bool Supports(object o)
		{
			// The match is exact and ordinal on the full name, so a subclass of the button item
			// type is not supported; a null argument throws NullReferenceException here.
			if (o.GetType().FullName.Equals(BAR_BUTTON_ITEM_CLASS))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, $"{TRANSLATOR}.Supports: {o.GetType()} in {o.GetType().Module.Name}");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the type name of the interface the given object implements for the virtual method framework
		/// </summary>
		/// <param name="o">The object</param>
		/// <returns>Type string name</returns>
		public override string VirtualInterfaceTypeName(object o)
		{
			if (Supports(o))
				return $"{typeof(IVirtualButton).FullName}, {typeof(IVirtualButton).Assembly.GetName().Name}";
			return string.Empty;
		}

		/// <summary>
		/// Returns the type name of the object that implements the interface for the given object for the virtual method framework
		/// </summary>
		/// <param name="o">The object</param>
		/// <returns>Type string name</returns>
		public override string TargetTypeName(object o)
		{
			if (Supports(o))
				return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual";
			return string.Empty;
		}

		/// <summary>
		/// Invokes the current click action for the bar button item
		/// </summary>
		/// <param name="o"></param>
		public override void PerformClick(ref ObjectUri o)
		{
			object button = VerifyButtonItem(o, "PerformClick");
			// The empty Type array selects the parameterless overload; if the call cannot be made,
			// only a warning is traced and the caller sees no error.
			if (!button.InvokeOverloadedMethod(null, "PerformClick", new Type[0], out _))
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "BarButtonItemTranslator.PerformClick: no item found to click");
			}
		}

		/// <summary>
		/// Verifies the BarButtonItem retrieved from the object Uri.
		/// </summary>
		/// <param name="o">Object Uri</param>
		/// <param name="methodName">Calling method name</param>
		/// <returns>BarButtonItem object</returns>
		private object VerifyButtonItem(ObjectUri o, string methodName)
		{
			object button = Broker.GetObjectFromId(o.Id);
			if (button == null)
			{
				ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, BAR_BUTTON_ITEM_CLASS);
				// An id the broker cannot resolve becomes an ArgumentNullException naming o, after
				// an error trace naming the calling method.
				throw new ArgumentNullException(nameof(o));
			}

			return button;
		}
	}
}
