/*
 * Core contract for a block bound to an object instance. It describes the bound member through the
 * instance identity, type, member infos, sub property and a static flag. It also records the
 * host's place in a parent and child host tree, its clone context and keys, and its input, output
 * and runtime links. At run time, values flow through GetDataValue, SetDataValue and GetInstance,
 * each scoped to one execution's ExecutionEventArgs. Instance information is primed, or member
 * infos replaced, before Fixup binds the host through a service provider.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using RaltaRix.Automation.Links;
using RaltaRix.Automation.Runtime;
using RaltaRix.Design;
using Torrovio.Shared.Remoting.Common;

namespace RaltaRix.Automation
{
	public interface IConnectableHost : IComponent, IDeserializationCallback
	{
		event ExecutionEventHandler ExceptionThrown;

		Automator Automator { get; }

		IProxyObject ContextProxy { get; }

		bool Initialized { get; }

		FixupStatus FixupStatus { get; set; }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		string DisplayName { get; }

		string ComponentName { get; }

		bool RequiresExecution { get; }

		bool BoundToInstance { get; }

		string InstanceName { get; }

		MemberPrototypeCollection MemberPrototypes { get; }

		/// <summary>
		/// InstanceUniqueId is settable while UniqueId is not, so through this interface the bound
		/// instance can change but the host's own identity cannot.
		/// </summary>
		ComponentIdentity InstanceUniqueId { get; set; }

		ComponentIdentity UniqueId { get; }

		Type InstanceType { get; }

		string InstanceTypeName { get; set; }

		MemberInfo MemberInfo { get; }

		MemberInfo[] MemberInfos { get; }

		bool IsStaticMember { get; }

		/// <summary>
		/// Gets  a sub property of object instance bound to this component.
		/// </summary>
		string SubProperty { get; }

		/// <summary>
		/// ParentConnectableHost and RootConnectableHost give the immediate and topmost hosts of
		/// the chain, and ParentMemberName names the member on the parent.
		/// </summary>
		IConnectableHost ParentConnectableHost { get; }

		IConnectableHost RootConnectableHost { get; }

		string ParentMemberName { get; }

		ComponentIdentity CloneContextId { get; }

		ComponentIdentity[] ParentContextIds { get; }

		KeyInfoCollection KeyInfos { get; }

		bool Contextless { get; }

		LinkCollection InputLinks { get; }

		LinkCollection OutputLinks { get; }

		List<RuntimeLink> RuntimeLinks { get; }

		bool RuntimeLinksConnected { get; set; }
		
		bool ExceptionsHandled { get; set; }
		

		#region Instance-based accessor members
		void PrimeInstanceInfo(ComponentIdentity instanceUniqueId, MemberInfo[] memberInfos, Type instanceType, string subProperty);

		object GetDataValue(string outputName, ExecutionEventArgs executionArgs);

		object GetDataValue
		(
			string outputName,
			ExecutionEventArgs executionArgs,
			bool watchEvaluation
		);

		void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs);

		object GetInstance(ExecutionEventArgs executionArgs);

		/// <summary>
		/// Fixup all the connectables to use Instantiated instances.
		/// </summary>
		/// <param name="serviceProvider"></param>
		void Fixup(IServiceProvider serviceProvider);

		/// <summary>
		/// Replaces the member infos.
		/// </summary>
		/// <param name="memberInfos">The member infos.</param>
		void ReplaceMemberInfos(MemberInfo[] memberInfos);
		#endregion

		#region Public methods

		ICollection<ComponentIdentity> GetKeyContextIds(MemberInfo outputMember);

		bool IsHostingService();
		/// <summary>
		/// The out overload also hands back the hosted service instance.
		/// </summary>
		bool IsHostingService(out object serviceInstance);

		bool IsOutOfScope();

		bool HasDefaultValue(string memberName);

		/// <summary>
		/// Type casts are stored per member name: ApplyTypeCast sets one, RemoveTypeCast drops it,
		/// and the getters report the cast type or its name.
		/// </summary>
		void ApplyTypeCast(string memberName, Type newType);

		void RemoveTypeCast(string memberName);

		string GetCastTypeName(string memberName);

		Type GetCastType(string memberName);

		/// <summary>
		/// BeginUpdateFittings and EndUpdateFittings bracket batches of fitting changes and are
		/// called in pairs.
		/// </summary>
		void BeginUpdateFittings();

		void EndUpdateFittings();

		bool ShouldUpdateDependency();

		string GetPlaybackDescription(bool eventLink);
		Dictionary<string, object> GetCachedOutput();

		void Restore(IServiceProvider serviceProvider = null);

		/// <summary>
		/// Together with AddChild and RemoveChild, these keep child hosts and cached results keyed
		/// by member name; SyncChildHostsAndResult takes both from another host, and RemoveChild
		/// takes the concrete ConnectableHost type rather than the interface.
		/// </summary>
		void SetChildHostsByMemberName(Dictionary<string, List<IConnectableHost>> childHostsByMemberName);

		void SetResultByMemberName(Dictionary<string, object> resultByMemberName);

		void SyncChildHostsAndResult(IConnectableHost connectableHost);

		void AddChild(string memberName, IConnectableHost childHost);

		void RemoveChild(ConnectableHost childHost);
		
		/// <summary>
		/// Indicates whether an Output member has been successfully evaluated.
		/// Note that if the same evaluation is requested simultaneously by
		/// multiple threads, each thread will return false until the first
		/// thread returns.
		/// </summary>
		bool IsValid { get; }
		bool IsPlaceholder { get; }

		bool IsNonInstantiatedPlaceholder
		{
			get;
			set;
		}

		bool IsDeprecated { get; }

		bool WillExecute { get; }



		#endregion
	}
}
