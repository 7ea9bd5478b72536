/*
 * Bridges a virtual control container to a remote native control through the dynamic
 * TranslatorObject held in NativeControl. Subscriptions, member calls and remote object creation
 * go through that proxy or through inherited remote helpers, and each result is wrapped in a
 * TranslatorObject bound to this container. Events raised by the proxy pass through
 * NativeControl_EventFired into the overridable OnEventFired. Attach records the design-time
 * connector type and then calls the OnSubscribe hook, so derived classes can subscribe once the
 * container is attached. The designer type name is derived from the most specific
 * IControlTarget-based interface the class implements.
 */
using Microsoft.CSharp.RuntimeBinder;
using RaltaRix.Adapters;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Mdct = Torrovio.Remoting.ExpressTranslators;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RaltaRix.ExpressTranslators
{
	/// <summary>
	/// See ExpressTargetBase documentation for more information.
	/// </summary>
	/// <seealso cref="RaltaRix.Adapters.Virtual.VirtualControlContainerTarget" />
	/// <seealso cref="RaltaRix.Adapters.ExpressTranslators.IExpressTranslatorBase" />
	public class ExpressTargetContainerBase : VirtualControlContainer, IExpressTranslatorBase
	{
		/// <summary>
		/// Only this constructor hooks EventFired, so OnEventFired runs for proxies that wrap this
		/// container but not for those built from an explicit target.
		/// </summary>
		public ExpressTargetContainerBase()
		{
			NativeControl = new TranslatorObject(this);
			((TranslatorObject)NativeControl).EventFired += NativeControl_EventFired;
		}

		public ExpressTargetContainerBase(Mdct.IExpressVirtualControl target)
		{
			NativeControl = new TranslatorObject(target);
		}

		/// <summary>
		/// Typed dynamic, so member calls on it are bound at run time rather than checked at
		/// compile time.
		/// </summary>
		public dynamic NativeControl { get; }

		/// <summary>
		/// When implemented, derived classes will return the value for its designer TypeName property.
		/// </summary>
		/// <param name="typeName">The TypeName value to be used by the target's designer.</param>
		/// <returns>True if the TypeName should be set in the target's designer.  Otherwise, return false and the designer will resolve the value.</returns>
		/// <exception cref="System.ApplicationException">Could not find a target interface implemented by the target object.</exception>
		public bool TryGetTargetDesignerTypeName(out string typeName)
		{
			// Resolves the most specific IControlTarget-derived interface; see GetTargetInterface.
			var targetInterface = GetTargetInterface(this);
			if (targetInterface == null)
				throw new ApplicationException("Could not find a target interface implemented by the target object.");

			typeName = null;
			if (targetInterface.Name.StartsWith("I"))
				typeName = targetInterface.Name.Remove(0, 1);
			if (typeName.EndsWith("Target"))
				typeName = typeName.Remove(typeName.Length - "Target".Length);

			switch (typeName)
			{
				// DataGrid maps to a designer name with no assembly qualifier, unlike the default
				// case.
				case "DataGrid":
					typeName = "RaltaRix.Adapters.Windows.Design.DataGridDesigner";
					break;
				default:
					typeName = "RaltaRix.Adapters.Windows.Design." + typeName + "Designer, RaltaRix.Adapters.Windows.Design";
					break;
			}

			// Always true, so the designer never falls back to resolving the name itself.
			return true;
		}

		public void Subscribe(string eventName)
		{
			// Forwarded by name to the remote control through the dynamic proxy.
			NativeControl.Subscribe(eventName);
		}

		public override void Attach(IControl control)
		{
			base.Attach(control);

			// In design mode the control must be a ControlBase, and this class's full name is
			// recorded as its UI connector type.
			if (Site.DesignMode)
			{
				var controlBase = control as ControlBase;
				if (controlBase == null)
					throw new ApplicationException("Control is not of type ControlBase");

				controlBase.UIConnectorType = GetType().FullName;
			}

			// OnSubscribe runs only when base.Attach left the container attached, so derived
			// subscriptions never target a detached control.
			if (IsAttached)
				OnSubscribe();
		}

		protected object CreateInstance(string typeName, params object[] paramArray)
		{
			if (string.IsNullOrEmpty(typeName))
				throw new ArgumentNullException(nameof(typeName));

			// Arguments are packed into object-info parameters, the remote instance is created,
			// and the reply goes through ReturnInfo.Validate before it is wrapped in a proxy tied
			// to this container.
			var p = BaseTranslatorObject.CreateObjectInfoParams(paramArray);
			var objectInfo = CreateRemoteInstance(typeName, p);
			var info = Mdct.ReturnInfo.Validate(objectInfo);
			return new TranslatorObject(this, info);
		}

		protected object CreateInstanceOfType(object instance, params object[] paramArray)
		{
			if (instance == null)
				throw new ArgumentNullException(nameof(instance));

			var translatorObject = instance as BaseTranslatorObject;
			if (translatorObject == null)
				throw new Torrovio.Exceptions.BaseApplicationException("'instance' must be of type 'BaseTranslatorObject'");

			if (translatorObject.Target == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Translator object's Target is null");

			// Creates a new remote instance of the same native type as an existing proxy's target.
			var typeName = translatorObject.Target.NativeControlTypeName;
			return CreateInstance(typeName, paramArray);
		}

		protected object GetRemoteType(string typeName)
		{
			if (string.IsNullOrWhiteSpace(typeName))
				throw new ArgumentNullException(nameof(typeName));

			object[] pa = { typeName };
			var p = BaseTranslatorObject.CreateObjectInfoParams(pa);
			// The remote method name comes from nameof, so it is the literal GetRemoteType and
			// must match a method on the remote object identified by Uri.ObjectId.
			var objectInfo = InvokeMethod(Uri.ObjectId, nameof(GetRemoteType), p);
			var info = Mdct.ReturnInfo.Validate(objectInfo);
			return new TranslatorObject(this, info);
		}

		protected virtual void OnEventFired(string eventName, dynamic sender, dynamic args)
		{
			Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
									$"{nameof(ExpressTargetBase)}.{nameof(OnEventFired)} - Control: {Name} Event: {eventName}");
		}

		/// <summary>
		/// Empty hook that Attach calls once the container is attached.
		/// </summary>
		protected virtual void OnSubscribe()
		{
		}

		#region Private Methods

		private void NativeControl_EventFired(dynamic sender, string eventName, dynamic args)
		{
			OnEventFired(eventName, sender, args);
		}

		private Type GetTargetInterface(IExpressTranslatorBase target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));

			Type targetInterface = null;

			var typeInterfaces = target.GetType().GetInterfaces();
			// Interfaces that other implemented interfaces inherit are dropped, so only the most
			// derived interfaces remain as candidates.
			var baseInterfaces = typeInterfaces.SelectMany(i => i.GetInterfaces());
			var candidateInterfaces = typeInterfaces.Where(i => baseInterfaces.All(b => b != i));

			// candidateInterfaces is a deferred query over this same array, so reversing the array
			// here reverses the order in which the loop below visits candidates.
			Array.Reverse(typeInterfaces);
			foreach (var i in candidateInterfaces)
			{
				// Stops at the first candidate that derives from IControlTarget but is not
				// IControlTarget itself; if IControlTarget is the only match it is returned, and
				// null is returned when nothing matches.
				if (typeof(IControlTarget).IsAssignableFrom(i))
				{
					targetInterface = i;
					if (i != typeof(IControlTarget))
						break;
				}
			}
			return targetInterface;
		}

		#endregion
	}
}
