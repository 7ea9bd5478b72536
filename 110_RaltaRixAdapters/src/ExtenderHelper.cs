/*
 * Exposes the attributed members of a separate extender object as dynamic members of a provider
 * and services calls on them by reflection. InitializeDynamicMembers rewrites the provider's
 * member list: it drops every member whose source type is Extender, then adds a property, method
 * or event entry for each public instance member tagged with ExtendMemberAttribute. CreateExtender
 * resolves the type by name through the component site's ITypeResolutionService, instantiates it
 * and fills three name-keyed dictionaries with the matching reflection objects. The handler
 * methods look names up in those dictionaries and act on the stored instance, so CreateExtender
 * must run before any of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.ApplicationFramework;
using Torrovio.Interop;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Abstract class used to put attributed extender members onto dynamic member providers.
	/// All public properties, events, and methods of the extender type that are marked with the
	/// <see cref="ExtendMemberAttribute"/> attribute are exposed as dynamic members of the provider.
	/// </summary>
    public abstract class ExtenderHelper : IDynamicEventHandler, IDynamicPropertyHandler, IDynamicMethodHandler
    {
		/// <summary>
		/// Field mExtender keeps the extender instance created by <see cref="CreateExtender"/>. Its members that are
		/// marked with the <see cref="ExtendMemberAttribute"/> attribute are serviced through this helper.
		/// </summary>
        private object mExtender;


        //-------------------------------------------------------
		/// <summary>
		/// Constructs a new ExtenderHelper instance passing a control or adapter that implements <see cref="IDynamicMemberProvider"/>.
		/// </summary>
		/// <param name="provider">The control or adapter that implements <see cref="IDynamicMemberProvider"/>.</param>
        public ExtenderHelper(IDynamicMemberProvider provider)
        {
			mProvider = provider;
			// The default HybridDictionary compares keys case-sensitively, so exposed names must
			// match exactly when looked up.
			mDynamicEventDictionary = new System.Collections.Specialized.HybridDictionary();
			mDynamicMethodDictionary = new System.Collections.Specialized.HybridDictionary();
			mDynamicPropertyDictionary = new System.Collections.Specialized.HybridDictionary();
        }

		/// <summary>
		/// Removes the previously injected extender members from the provider and adds the members of the
		/// specified extender type that are marked with the <see cref="ExtendMemberAttribute"/> attribute.
		/// </summary>
		/// <param name="component">The component (control or adapter) whose site provides the type resolution service.</param>
		/// <param name="extenderType">The extender type.</param>
		/// <exception cref="BaseApplicationException">
		/// Error happens if the component.Site does not provide the required services.
		/// </exception>
        protected virtual void InitializeDynamicMembers(IComponent component, Type extenderType)
        {
			// Removal works on a snapshot copy, because removing from the live collection while
			// enumerating it would break the enumeration; the lock keeps the list from changing
			// between the copy and the removals.
			lock (mProvider.DynamicMembers.SyncRoot)
			{
				IDynamicMember[] members = new IDynamicMember[mProvider.DynamicMembers.Count];
				mProvider.DynamicMembers.CopyTo(members, 0);
				foreach (IDynamicMember member in members)
				{
					// Only members whose source type is Extender are removed, so members from
					// other sources stay, and a repeated call replaces the previous extender's
					// members instead of adding duplicates.
					if (DynamicMemberSources.ParseType(member.Source) == "Extender")
						mProvider.DynamicMembers.Remove(member);
				}
			}

			// The component must be sited, since Site is dereferenced directly; by this point the
			// old extender members are already gone, so a missing service leaves the provider with
			// none.
			ITypeResolutionService typeRes = component.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

			if (typeRes == null)
				throw new BaseApplicationException("ITypeResolutionService is unavailable. Cannot initialize dynamic members.");

			// Make sure we will be able to resolve this type and find its members later
			typeRes.ReferenceAssembly(extenderType.Assembly.GetName());


			// We want to add all public properties that are tagged with "ExtendMember" attribute
			foreach (PropertyInfo property in extenderType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				ExtendMemberAttribute extendAttribute;
				if ( (extendAttribute = Attribute.GetCustomAttribute(property, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					// For example, [ExtendMember("Speed")] on a property named Rate registers it
					// as Speed, while a bare [ExtendMember] keeps the name Rate.
					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : property.Name;
					
					// CanRead and CanWrite are passed through, so a get-only extender property
					// becomes a read-only dynamic property.
					DynamicPropertyInfo info = mProvider.DynamicMembers.AddProperty(memberName, property.PropertyType, property.CanRead, property.CanWrite);

					info.Source = DynamicMemberSources.Format("Extender", extenderType.FullName);
				}
			}


			foreach (MethodInfo method in extenderType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod))
			{
				ExtendMemberAttribute extendAttribute;

				if ( (extendAttribute = Attribute.GetCustomAttribute(method, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					ParameterInfo[] parameters = method.GetParameters();
					// Each reflected parameter is wrapped one for one in the same order, so the
					// dynamic signature mirrors the real method that InvokeMethod later calls.
					DynamicParameterInfo[] myParameters = new DynamicParameterInfo[parameters.Length];
					for (int i=0; i<parameters.Length; i++)
						myParameters[i] = new DynamicParameterInfo(parameters[i]);

					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : method.Name;

					DynamicMethodInfo info = mProvider.DynamicMembers.AddDynamicMethod(memberName, myParameters, method.ReturnType, null);

					info.Source = DynamicMemberSources.Format("Extender", extenderType.FullName);
				}
			}

			foreach (EventInfo evnt in extenderType.GetEvents(BindingFlags.Public | BindingFlags.Instance))
			{
				ExtendMemberAttribute extendAttribute;

				if ( (extendAttribute = Attribute.GetCustomAttribute(evnt, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : evnt.Name;

					DynamicEventInfo info = mProvider.DynamicMembers.AddEvent(memberName, evnt.EventHandlerType);

					info.Source = DynamicMemberSources.Format("Extender", extenderType.FullName);
				}
			}

        }


		/// <summary>
		/// Uses the same attribute scan and naming rule as InitializeDynamicMembers, so names
		/// registered on the provider resolve here when both are given the same type. The extender
		/// type needs a public parameterless constructor, or Activator.CreateInstance throws.
		/// </summary>
		protected virtual object CreateExtender(IComponent component, string extenderTypeString)
		{
			if (extenderTypeString == null)
				throw new ArgumentNullException("extenderTypeString");

			ITypeResolutionService typeRes = component.Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

			if (typeRes == null)
				throw new BaseApplicationException("ITypeResolutionService is unavailable. Cannot create extender.");

			Type extenderType = typeRes.GetType(extenderTypeString);

			// ITypeResolutionService.GetType returns null for a name it cannot resolve, which is
			// turned into an explicit error here.
			if (extenderType == null)
                throw new BaseApplicationException(string.Format("Extender type {0} could not be resolved.", extenderTypeString));

			mExtender = Activator.CreateInstance(extenderType);

			// We want to add all public properties that are tagged with "ExtendMember" attribute
			foreach (PropertyInfo property in extenderType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				ExtendMemberAttribute extendAttribute;
				if ( (extendAttribute = Attribute.GetCustomAttribute(property, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : property.Name;
					// IDictionary.Add rejects an existing key, so this method can fill the
					// dictionaries only once per helper; two tagged members mapped to the same
					// name also throw here, after mExtender has already been replaced.
					mDynamicPropertyDictionary.Add(memberName, property);
				}
			}


			foreach (MethodInfo method in extenderType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod))
			{
				ExtendMemberAttribute extendAttribute;

				if ( (extendAttribute = Attribute.GetCustomAttribute(method, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : method.Name;

					// Overloads share one name, so tagging two overloads of a method makes Add
					// throw.
					mDynamicMethodDictionary.Add(memberName, method);
				}
			}

			foreach (EventInfo evnt in extenderType.GetEvents(BindingFlags.Public | BindingFlags.Instance))
			{
				ExtendMemberAttribute extendAttribute;

				if ( (extendAttribute = Attribute.GetCustomAttribute(evnt, typeof(ExtendMemberAttribute)) as ExtendMemberAttribute) != null)
				{
					string memberName = extendAttribute.MemberName != null ? extendAttribute.MemberName : evnt.Name;

					mDynamicEventDictionary.Add(memberName, evnt);
				}
			}

			return mExtender;
		}

		/// <summary>
		/// Keyed by exposed member name and filled only by CreateExtender; the other two
		/// dictionaries follow the same rule.
		/// </summary>
		IDictionary mDynamicEventDictionary;

		/// <summary>
		/// Hands back the stored extender together with the EventInfo so the caller can attach
		/// handlers to the real event. The sourceString argument is not consulted.
		/// </summary>
		public void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string sourceString)
		{
			// The indexer yields null for an unknown name, so a missing event reaches the
			// exception below instead of throwing here.
			EventInfo ei = mDynamicEventDictionary[name] as EventInfo;
            
			if (ei != null)
			{
				eventInfo = ei;
				instance =  mExtender;
				return;
			}

            throw new BaseApplicationException(string.Format("Extended event {0} does not exist.", name));
        }

		IDynamicMemberProvider mProvider;
		IDictionary mDynamicPropertyDictionary;

		IDictionary mDynamicMethodDictionary;

		/// <summary>
		/// The arguments go straight to MethodInfo.Invoke, so their count and types must match the
		/// reflected signature; an exception thrown inside the extender method arrives wrapped in
		/// TargetInvocationException.
		/// </summary>
		public object InvokeMethod(string methodName, object[] parameters, string sourceString)
		{
			MethodInfo mi = mDynamicMethodDictionary[methodName] as MethodInfo;

			if (mi != null)
				return mi.Invoke(mExtender, parameters);
			else
                throw new BaseApplicationException(string.Format("Extended method {0} does not exist.", methodName));
        }


		/// <summary>
		/// Before CreateExtender has run, the dictionary is empty, so every name reaches the
		/// exception.
		/// </summary>
		public object GetPropertyValue(string propertyName, string sourceString)
		{
			PropertyInfo pi = mDynamicPropertyDictionary[propertyName] as PropertyInfo;

			if (pi != null)
				return pi.GetValue(mExtender, null);
			else
                throw new BaseApplicationException(string.Format("Extended property {0} does not exist.", propertyName));
        }

		/// <summary>
		/// A get-only extender property is still in the dictionary; for it, PropertyInfo.SetValue
		/// throws ArgumentException rather than the application exception below.
		/// </summary>
		public void SetPropertyValue(string propertyName, object newValue, string sourceString)
		{
			PropertyInfo pi = mDynamicPropertyDictionary[propertyName] as PropertyInfo;

			if (pi != null)
				pi.SetValue(mExtender, newValue, null);
			else
                throw new BaseApplicationException(string.Format("Extended property {0} does not exist.", propertyName));
        }

    }
}
