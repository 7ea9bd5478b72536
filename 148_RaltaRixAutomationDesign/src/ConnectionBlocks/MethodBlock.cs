/*
 * Keeps a method block's trailing "params" fittings in step with its links: one free placeholder
 * fitting stays at the end, a new one is added when that placeholder becomes connected, and a
 * params fitting is removed when it is disconnected. Port lookup falls back to matching alias
 * names for dynamic property members. Initialize must run before any port event, since it checks
 * that the host is a ConnectableMethod, stores it and subscribes to the member change service;
 * Dispose releases both. When the method's member changes, OnMemberChanged points dynamic property
 * ports at the current property objects and reorders the body fittings.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Linq;

using RaltaRix.Serialization;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Design;
using RaltaRix.Automation.Attributes;

using Reflection = System.Reflection;

using RaltaRix.DynamicMembers;
using RaltaRix.Automation.Design.Services;

#endregion

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>
	/// Represents a <see cref="ConnectableMethod" />
	/// </summary>
	public class MethodBlock : ConnectionBlock
	{
		#region Fields

		/// <summary>
		/// The host cast to ConnectableMethod, set in Initialize and cleared in Dispose; the port
		/// and member handlers all use it.
		/// </summary>
		private ConnectableMethod mConnectableMethod;

		#endregion

		#region Overrides

		/// <summary>
		/// Handler is invoked when a port on this connection block transitions into a connected state.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="port"></param>
		/// <param name="otherPort"></param>
		/// <param name="disconnectingFromPort"></param>
		protected override void OnPortConnected(
			AutomationLink link,
			ConnectionPort port,
			ConnectionPort otherPort,
			ConnectionPort disconnectingFromPort)
		{
			// The base class handles the connection itself; the code below only adjusts the params
			// list afterwards.
			base.OnPortConnected(link, port, otherPort, disconnectingFromPort);
			
			//if execution port exit
			if (port.MemberInfo == null) return;
			
			// Only params parameters grow the list; ordinary parameters stop here.
			if (!mConnectableMethod.IsParamsParameter(port.MemberInfo.Name)) return;

			// A link moved from another params port on the same method frees that port, whose
			// fitting OnPortDisconnected removes, so the count stays the same and no extra
			// placeholder is needed.
			if (disconnectingFromPort != null
				&& disconnectingFromPort.MemberInfo != null
				&& disconnectingFromPort.MemberComponentId == mConnectableMethod.UniqueId
				&& mConnectableMethod.IsParamsParameter(disconnectingFromPort.MemberInfo.Name))
			{
				//if connecting from another params we don't need to add yet another fitting block 
				//because we'll be losing another so the total count remains the same.
				return;
			}

			// The last body fitting is taken as the params placeholder; this needs at least one
			// fitting, and two when the last one has no in port.
			var lastBlock = (FittingBlock)BodyFittings[BodyFittings.Count - 1];
			
			//The last element could be the focus element placeholder; try count - 2 in this case.
			if (lastBlock.InPort == null)
			{
				lastBlock = (FittingBlock)BodyFittings[BodyFittings.Count - 2];
			}

			// If the placeholder is still free, the new link went to an earlier params port and
			// nothing is added.
			if (!lastBlock.InPort.Connected) return;

			//The params placeholder at the end is now in use, so add a new one.
			mConnectableMethod.AddParamsParameter();
		}

		/// <summary>
		/// Handler is invoked when a port on this connection block transitions to a disconnected state.
		/// </summary>
		/// <param name="link"></param>
		/// <param name="port"></param>
		/// <param name="otherPort"></param>
		/// <param name="connectingToPort"></param>
		protected override void OnPortDisconnected(AutomationLink link,
			ConnectionPort port,
			ConnectionPort otherPort,
			ConnectionPort connectingToPort)
		{
			base.OnPortDisconnected(link, port, otherPort, connectingToPort);

			//if execution port exit
			if (port.MemberInfo == null) return;

			if (!mConnectableMethod.IsParamsParameter(port.MemberInfo.Name)) return;

			//See comments in OnPortConnected.
			var lastBlock = (FittingBlock)BodyFittings[BodyFittings.Count - 1];
			if (lastBlock.InPort == null)
			{
				lastBlock = (FittingBlock)BodyFittings[BodyFittings.Count - 2];
			}

			// True when the same link is being dragged onto the free placeholder; that slot is
			// about to be taken, so a fresh placeholder is added after the removal.
			var enteringParamsContext = connectingToPort != null && connectingToPort == lastBlock.InPort;
			
			// The disconnected params fitting is removed by its member name, shrinking the list by
			// one.
			mConnectableMethod.RemoveParamsFitting(port.MemberInfo.Name);
			
			if (enteringParamsContext)
			{
				//if param was disconnected while moving into params context we need to replace params placeholder at end of list
				mConnectableMethod.AddParamsParameter();
			}
		}

		/// <summary>
		/// Gets the <see cref="ConnectionPort" /> that was requested by the caller and null if not found.
		/// Additionally if the port being requested is a property then try our internal set of named ConnectionPorts here ourselves.
		/// </summary>
		/// <param name="memberName"></param>
		/// <param name="memberType"></param>
		/// <param name="inPort"></param>
		/// <param name="memberComponentId"></param>
		/// <returns></returns>
		public override IConnectionPort GetPort(string memberName, System.Reflection.MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId)
		{
			var retVal = base.GetPort(memberName, memberType, inPort, memberComponentId);

			// Dynamic params members are not found by name, so for property requests the body
			// fittings are scanned for a mutable member whose AliasName matches, on the in or out
			// side as inPort asks. The first match wins; other member types keep the base result,
			// which may be null.
			if (retVal == null && memberType == System.Reflection.MemberTypes.Property)
			{
				//dynamic params param don't work off this particular code path since they have dynamic memberinfos
				//instead match on the alias names of the fittings
				foreach (FittingBlock fittingBlock in BodyFittings)
				{
					if (inPort)
					{
						if (fittingBlock.InMemberInfo is IMutableMember && fittingBlock.InMemberInfo.MemberType == System.Reflection.MemberTypes.Property)
						{
							if (((IMutableMember)fittingBlock.InMemberInfo).AliasName == memberName)
							{
								retVal = fittingBlock.InPort;
								break;
							}
						}
					}
					else
					{
						if (fittingBlock.OutMemberInfo is IMutableMember && fittingBlock.OutMemberInfo.MemberType == System.Reflection.MemberTypes.Property &&
							((IMutableMember)fittingBlock.OutMemberInfo).AliasName == memberName)
						{
							retVal = fittingBlock.OutPort;
							break;
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Overridable to perform initialization.
		/// </summary>
		/// <param name="connectableHost">The owner of this automation.</param>
		/// <param name="serviceProvider">The container.</param>
		/// <param name="initialCreate">True if this is the first time this block is being initialized; False if called from a persistence context.</param>
		public override void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(connectableHost, serviceProvider, initialCreate);

			// Checked right after base initialization so a wrong host fails at once with
			// InvalidCastException rather than later inside a port handler.
			if (!(ConnectableHost is ConnectableMethod))
			{
				throw new InvalidCastException("MethodBlock's ConnectableHost must be of type ConnectableMethod.");
			}

			mConnectableMethod = (ConnectableMethod)ConnectableHost;

			//get change service and register for change events
			mMemberChangeService = ConnectableHost.Site.GetService<IMemberChangeService>(true);
			mMemberChangeService.MemberChanged += OnMemberChanged;
		}

		/// <summary>
		/// Perform dispose duties.
		/// </summary>
		public override void Dispose()
		{
			mConnectableMethod = null;

			// Guarded because Dispose can run when Initialize never subscribed.
			if (mMemberChangeService != null)
			{
				mMemberChangeService.MemberChanged -= OnMemberChanged;
				mMemberChangeService = null;
			}

			base.Dispose();
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Invoked whenever a member changes; for instance if a member is removed after being found to still be used, this
		/// is invoked when the existing usages are removed, and then the actualy request to remove is invoked. In this case
		/// this method will be invoked twice, once for removing the reference and then once for removing the member itself.
		/// </summary>
		private void OnMemberChanged(object sender, MemberChangedEventArgs e)
		{
			// Events about any other member are ignored; only a change reported against this
			// block's own method refreshes the fittings.
			if (e.OldMemberInfo != (System.Reflection.MemberInfo)mConnectableMethod.Method) 
			{
				return;
			}

			//if member is changed we may have to refresh the member info of any parameter if it comes from a dynamic set
			foreach (FittingBlock fitting in BodyFittings)
			{
				//Anything on the in port that points to a property has to forward to the connectablemethod otherwise it points
				//to a DynamicPropertyInfo as recorded at design time, otherwise there is no way to recreate the method
				//if decompiled and recompiled and property has been refreshed. This also deals with extrs and sets and the parameters
				//to any services and data assets that are connectable.
				
				if (fitting.InPort?.MemberInfo is DynamicPropertyInfo)
				{
					// The current property is looked up by the old member's name in the method's
					// dynamic members and swapped into the concrete port, so existing links follow
					// the rebuilt member. A missing name throws ApplicationException, leaving the
					// later fittings unchanged.
					System.Reflection.MemberInfo updatedProperty = mConnectableMethod.DynamicMembers.GetProperty(fitting.InPort.MemberInfo.Name);
					if (updatedProperty == null)
					{
						throw new ApplicationException("MethodBlock unable to get property for param: '" + fitting.InPort.MemberInfo.Name + "'");
					}

					fitting.ConcreteInPort.MemberInfo = updatedProperty;
				}

				//same for out ports but these would only be assets that output data.
				if (fitting.OutPort?.MemberInfo is DynamicPropertyInfo)
				{
					// The same swap for out ports, which by the comment above only carry
					// data-producing assets.
					System.Reflection.MemberInfo updatedProperty = mConnectableMethod.DynamicMembers.GetProperty(fitting.OutPort.MemberInfo.Name);
					if (updatedProperty == null)
					{
						throw new ApplicationException("MethodBlock unable to get property for param: '" + fitting.OutPort.MemberInfo.Name + "'");
					}

					fitting.ConcreteOutPort.MemberInfo = updatedProperty;
				}
			}
			
			//This finds an existing method that has had it's params changed.
			if (mConnectableMethod.MemberInfo is DynamicMethodInfo)
			{
				// Only a dynamic method can have its parameter list change, so only then are the
				// body fittings re-sorted.
				RefreshMethodBodyFittingsOrder();
			}
		}

		#endregion
	}
}
