/*
 * Index of connectables by component identity. It answers which components depend on a given one
 * and which connectables belong to a component, optionally narrowed by a parent ID or by member
 * infos. BeginUpdate and EndUpdate bracket batches, SuppressDependencyCheck skips checks for the
 * listed IDs, and OnConnectableChanged reports a host's instance moving from an old ID to a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation
{
	using RaltaRix.Design;

	public interface IConnectableIndexService
	{
		void BeginUpdate();
		void EndUpdate();
		void SuppressDependencyCheck(IEnumerable<ComponentIdentity> uniqueIds);

		ComponentIdentityCollection GetDependantComponentIds(ComponentIdentity uniqueId);
		ComponentIdentityCollection GetDependantComponentIds(ComponentIdentity uniqueId, bool includeDeletedComponents);
		string[] GetDependantComponentNames(ComponentIdentity uniqueId);
		ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId, ComponentIdentity parentId);
		ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId);
		ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId, MemberInfo[] memberInfos);
		ComponentIdentityCollection GetComponentConnectableIds(ComponentIdentity uniqueId, ComponentIdentity parentId, MemberInfo[] memberInfos);
		void OnConnectableChanged(ComponentIdentity connectableHostId, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId);

		event ComponentRemovingEventHandler ComponentRemoving;
		event EventHandler ComponentAdded;
		event EventHandler ComponentRemoved;
		event EventHandler Changed;
	}
}
