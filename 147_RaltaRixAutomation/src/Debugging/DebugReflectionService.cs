/*
 * Lets a debugger read or write a component's public property, or call its public method, by
 * reflection, starting from the component's identity text. Each public method parses that text
 * into a ComponentIdentity. It then has GetInstance resolve the live object through the component
 * index service and, if asked, step into one of that object's public properties. Only after that
 * does it look up the member on the resulting object's runtime type. The static ServiceProvider
 * must be set before any instance is constructed, and deriving from MarshalByRefObject lets
 * callers in another application domain reach it by reference.
 */
using System;
using System.Reflection;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Debugging
{
	public class DebugReflectionService : MarshalByRefObject
	{
		public readonly IComponentIndexService mComponentIndexService;
		/// <summary>
		/// Shared by every instance but read only in the constructor, so changing it later affects
		/// only services constructed afterward.
		/// </summary>
		public static IServiceProvider ServiceProvider 
		{ 
			get; 
			set; 
		}

		public DebugReflectionService()
		{
			if (ServiceProvider == null) { throw new ApplicationException("ServiceProvider is not available."); }
			this.mComponentIndexService = ServiceProvider.GetService<IComponentIndexService>(true);
		}

		public object GetProperty(string compIdText, string instancePropName, string propName)
		{
			if (string.IsNullOrEmpty(compIdText)) { throw new ArgumentNullException("compIdText"); }

			var compId = new ComponentIdentity(compIdText);

			var inst = GetInstance(compId, instancePropName);

			// Only public instance properties are found; a static or non-public property leaves
			// propInfo null and raises the error below.
			var propInfo = inst.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public);
			if (propInfo == null) throw new BaseApplicationException($"Object does not have public property named: {propName}. CompId: {compId} instancePropName: {instancePropName}");



			var value = propInfo.GetValue(inst, null);

			return value;
		}

		public void SetProperty(string compIdText, string instancePropName, string propName, object value)
		{
			if (string.IsNullOrEmpty(compIdText)) { throw new ArgumentNullException("compIdText"); }

			var compId = new ComponentIdentity(compIdText);

			var inst = GetInstance(compId, instancePropName);

			var propInfo = inst.GetType().GetProperty(propName, BindingFlags.Instance | BindingFlags.Public);
			if (propInfo == null) throw new BaseApplicationException($"Object does not have public property named: {propName}. CompId: {compId} instancePropName: {instancePropName}");



			propInfo.SetValue(inst, value, null);
		}

		public object InvokeMethod(string compIdText, string instancePropName, string methodName, object[] paramArray)
		{
			if (string.IsNullOrEmpty(compIdText)) { throw new ArgumentNullException("compIdText"); }

			var compId = new ComponentIdentity(compIdText);

			var inst = GetInstance(compId, instancePropName);

			// The method is chosen by name only, not by paramArray, so paramArray must then fit
			// that method's parameters for Invoke.
			var method = inst.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public);
			if (method == null) throw new BaseApplicationException($"Object does not have public method named: {methodName}. CompId: {compId} instancePropName: {instancePropName}");





			var result = method.Invoke(inst, paramArray);

			return result;
		}

		private object GetInstance(ComponentIdentity compId, string instancePropName)
		{
			object inst = this.mComponentIndexService.GetInstance(compId);

			if (inst == null) throw new BaseApplicationException("Could not find component with ID: " + compId);

			// A blank instancePropName makes the component itself the target; otherwise the value
			// of its public property becomes the target, so a component with a property Grid
			// yields the Grid object.
			if (!string.IsNullOrWhiteSpace(instancePropName))
			{
				var propInfo = inst.GetType().GetProperty(instancePropName, BindingFlags.Instance | BindingFlags.Public);
				if (propInfo == null) throw new BaseApplicationException("Component does not have public property named: " + instancePropName);
				inst = propInfo.GetValue(inst, null);
				// A null property value raises PropertyNullException with the component ID and
				// property name, which keeps it distinct from a missing property.
				if (inst == null)
					throw new PropertyNullException("Instance property is null", compId.ToString(), instancePropName);




			}
			return inst;
		}
	}
}
