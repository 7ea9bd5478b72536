/*
 * Models one end of a link on the design surface as a GoPort. It records a part id, a member name
 * and kind, and the identities of the member component and the connectable component. The
 * constructor sets the port's link rules from its direction, then calls
 * GetConnectionPortConnectableType to resolve which property, method, event or other member of the
 * connectable component the port stands for. That lookup matches a member prototype against the
 * bound instance for a ComponentTypeInfo placeholder, or matches the MemberInfos of a live
 * ConnectableHost. DecisionConnectionPortValidator is an output port that also carries a parent
 * member name and a decision value.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using Northwoods.Go;

using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design.Validators
{
	/// <summary>
	/// This class represents a port on an object. It provides input to the Link class which models the connection
	/// between two objects (two ports.)
	/// </summary>
	[ToolboxItem(false)]
	public class ConnectionPortValidator : GoPort
	{
		protected readonly bool mInputPort = true;
		protected int mPartId;
		protected MemberInfo mMemberInfo;
		protected string mMemberName;
		protected MemberTypes mMemberType;
		protected ComponentIdentity mComponentId = ComponentIdentity.Empty;
		protected IServiceProvider mServiceProvider;
		protected IComponentIndexService mComponentIndexService;
		protected MemberTypes mConnectableMemberType;
		protected string mConnectableMemberName;
		protected ComponentIdentity mConnectableComponentId = ComponentIdentity.Empty;

		/// <summary>
		/// A null service provider skips the index service lookup; a provider without
		/// IComponentIndexService throws ServiceNotAvailableException.
		/// </summary>
		public ConnectionPortValidator(bool inputPort, int partId, string memberName, MemberTypes memberType, ComponentIdentity componentId, ComponentIdentity connectableId, IServiceProvider serviceProvider)
		{
			mServiceProvider = serviceProvider;
			if(mServiceProvider != null)
			{
				mComponentIndexService = mServiceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
				if (mComponentIndexService == null)
				{
					throw new ServiceNotAvailableException(typeof(IComponentIndexService));
				}
			}
			mPartId = partId;
			mInputPort = inputPort;
			mComponentId = componentId;
			mConnectableComponentId = connectableId;
			mMemberName = memberName;
			mMemberType = memberType;

			// Link rules on the port: no second link between the same ports, and no link to
			// another port on its own node.
			this.IsValidDuplicateLinks = false;

			// Direction picks the link end: an input port only accepts the To end of a link and an
			// output port only the From end.
			this.IsValidFrom = !mInputPort;
			this.IsValidTo = mInputPort;

			this.IsValidSelfNode = false;

			// Ports are fixed 8 by 8 squares that cannot be reshaped, resized or rescaled;
			// dragging one moves its node.
			this.Width = 8;
			this.Height = 8;

			this.Reshapable = false;
			this.Resizable = false;
			this.AutoRescales = false;
			this.DragsNode = true;

			// Runs last so the ids and member name it reads through the properties are already
			// set.
			GetConnectionPortConnectableType(this, serviceProvider, out mConnectableMemberType, out mConnectableMemberName);
		}

		public int PartId 
		{
			get{ return mPartId; }
		}
		public string MemberName
		{
			get{ return mMemberName; }
		}
		public MemberTypes MemberType
		{
			get{ return mMemberType; }
		}
		public MemberTypes ConnectableMemberType 
		{
			get{ return mConnectableMemberType; }
		}
		public string ConnectableMemberName 
		{
			get{ return mConnectableMemberName; }
		}
		public MemberInfo MemberInfo
		{
			get{ return mMemberInfo; }
		}
		public ComponentIdentity MemberComponentId
		{
			get{ return mComponentId; }
		}
		public ComponentIdentity ConnectableComponentId
		{
			get{ return mConnectableComponentId; }
		}
		public bool InputPort
		{
			get{ return mInputPort;}
		}
		
		/// <summary>
		/// A single prototype is returned whatever its name; otherwise the first one with an
		/// exactly matching name, or null. For example, a collection holding only "Speed" still
		/// matches the name "Rate".
		/// </summary>
		static MemberPrototype FindPrototype(string name, MemberPrototypeCollection collection)
		{
			if(collection.Length == 1)
				return collection[0];
			foreach(MemberPrototype p in collection)
				if(p.MemberName.Equals(name))
					return p;
			return null;
		}

		/// <summary>
		/// Same rule as FindPrototype, applied to reflected members.
		/// </summary>
		static MemberInfo FindMember(string name, MemberInfo[] collection)
		{
			if(collection.Length == 1)
				return collection[0];
			foreach(MemberInfo p in collection)
				if(p.Name.Equals(name))
					return p;
			return null;
		}

		/// <summary>
		/// Outputs start as MemberTypes.All and an empty name and keep those values whenever a step
		/// finds nothing: no index service, an empty connectable id, an unknown component, a
		/// missing instance or a missing prototype. Exceptions are published rather than thrown,
		/// leaving whatever was assigned before.
		/// </summary>
		public static void GetConnectionPortConnectableType(ConnectionPortValidator port, IServiceProvider serviceProvider, out MemberTypes memberType, out string memberName)
		{
			memberType = MemberTypes.All;
			memberName = string.Empty;
			try{
				IComponentIndexService indexService = serviceProvider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;

				if(indexService != null && !ComponentIdentity.IsNullOrEmpty(port.ConnectableComponentId))
				{
					IComponent component = indexService.GetInstance(port.ConnectableComponentId);
					
					if(component == null)
						return; 

					if(component is ComponentTypeInfo)
					{
						ComponentTypeInfo cType = component as ComponentTypeInfo;
						// The placeholder's InstanceUniqueId leads to the real instance; if that
						// instance is itself a ComponentTypeInfo, its FundamentalType is the type
						// reflected on.
						ComponentIdentity instanceId = cType.GetExtendedMetaData("InstanceUniqueId") as ComponentIdentity;
						if(instanceId == null)
							return;
						if(ComponentIdentity.Empty.Equals(instanceId))
							return;
						IComponent instance = indexService.GetInstance(instanceId);
						Type instanceType = null;
						if(instance != null)
							instanceType = instance.GetType();
						if(instance is ComponentTypeInfo)
							instanceType = ((ComponentTypeInfo)instance).FundamentalType;
						if(instanceType == null)
							return;
						object ob = cType.GetExtendedMetaData("MemberPrototypes");
						if(ob == null)
							return;
						MemberPrototypeCollection coll = ob as MemberPrototypeCollection;
						if(coll == null)
							return;

						// The exact host type picks the member kind. The kind is set even when
						// reflection finds no member of that name, in which case the name stays
						// empty.
						if(cType.Type.IsSubclassOf(typeof(ConnectableHost)))
						{
							MemberPrototype prototype = FindPrototype(port.MemberName, coll);
							if(prototype == null)
								return;
							if(cType.Type.Equals(typeof(ConnectableProperties)))
							{
								memberType = MemberTypes.Property;
								PropertyInfo pinfo = instanceType.GetProperty(prototype.MemberName);
								if(pinfo != null)
									memberName = pinfo.Name;
							}
							else if(cType.Type.Equals(typeof(ConnectableMethod)))
							{
								memberType = MemberTypes.Method;
								// Methods are matched by name and by the prototype's parameter
								// types, so an overload with other parameters is not picked.
								MethodInfo mInfo = instanceType.GetMethod(prototype.MemberName, prototype.Signature.ToTypeArray(serviceProvider));
								if(mInfo != null)
									memberName = mInfo.Name;
							}
							else if(cType.Type.Equals(typeof(ConnectableEvent)))
							{
								memberType = MemberTypes.Event;
								MemberInfo prop = instanceType.GetEvent(prototype.MemberName);
								if(prop != null)
									memberName = prop.Name;
							}
							else
							{
								// Any other host type gets MemberTypes.Custom and the name of the
								// first member found with that name.
								memberType = MemberTypes.Custom;
								MemberInfo[] infos = instanceType.GetMember(prototype.MemberName);
								if(infos != null && infos.Length > 0 && infos[0] != null)
									memberName = infos[0].Name;
							}
						}
					}
					else
					{
						// For a live host the members come from its MemberInfos, and a null array
						// stops the lookup.
						Type instanceType = component.GetType();
						ConnectableHost connectHost = component as ConnectableHost;
						if(connectHost == null)
							return;
						if(connectHost.MemberInfos == null)
							return;
						if(instanceType.IsSubclassOf(typeof(ConnectableHost)))
						{
							MemberInfo memberInfo = FindMember(port.MemberName, connectHost.MemberInfos);

							if(instanceType.Equals(typeof(ConnectableProperties)))
							{
								memberType = MemberTypes.Property;
								PropertyInfo pinfo = memberInfo as PropertyInfo;
								if(pinfo != null)
									memberName = pinfo.Name;
							}
							else if(instanceType.Equals(typeof(ConnectableMethod)))
							{
								memberType = MemberTypes.Method;
								MethodInfo mInfo = memberInfo as MethodInfo;
								if(mInfo != null)
									memberName = mInfo.Name;
							}
							else if(instanceType.Equals(typeof(ConnectableEvent)))
							{
								memberType = MemberTypes.Event;
								MemberInfo prop = memberInfo as MemberInfo;
								if(prop != null)
									memberName = prop.Name;
							}
							else
							{
								memberType = MemberTypes.Custom;
								if(memberInfo != null)
									memberName = memberInfo.Name;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Diagnostic.PublishException(ex, null);
			}
		}
	}

	[ToolboxItem(false)]
	public class DecisionConnectionPortValidator : ConnectionPortValidator
	{
		private readonly string mParentMemberName;
		private readonly string mDecisionValue;

		/// <summary>
		/// Always passes false to the base, so a decision port is an output port usable only as a
		/// link's From end.
		/// </summary>
		public DecisionConnectionPortValidator(string parentMemberName, string decisionValue, int partId, 
			string memberName, MemberTypes memberType, ComponentIdentity componentId, ComponentIdentity connectableId, IServiceProvider serviceProvider) :
			base(false, partId, memberName, memberType, componentId, connectableId, serviceProvider)
		{
			mParentMemberName = parentMemberName;
			mDecisionValue = decisionValue;
		}

		public string ParentMemberName
		{
			get{ return mParentMemberName;}
		}
		public string DecisionValue
		{
			get{ return mDecisionValue;}
		}
	}
}
