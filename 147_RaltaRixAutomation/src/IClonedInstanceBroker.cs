/*
 * Cloning service that tracks clone instances by Guid key. Blueprints are registered from a
 * control and returned as XPath navigators, and each registered instance receives a key. Lookups
 * start from a clone context ID with a name and key, or from a key alone, and lead back to the
 * instance, its parent, its prototype or its context ID. BeginUpdate and EndUpdate bracket batches
 * of changes.
 */
using System;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Services;
using System.Xml.XPath;

namespace RaltaRix.Automation
{
	public interface IClonedInstanceBroker : ICloningService
	{
		void BeginUpdate();
		void EndUpdate();
		XPathNavigator RegisterCloneBlueprint(IComponent control);
		Guid RegisterInstance(IComponent instance);
		void UnregisterInstance(IComponent instance);
		IComponent GetInstance(ComponentIdentity cloneContextId, string name, Guid key);
		IComponent[] GetClones(IComponent component);
		Guid GetKey(IComponent instance);
		IComponent GetPrototype(ComponentIdentity cloneContextId);
		Guid GetPrototypeKey(ComponentIdentity cloneContextId);
		IComponent GetCloneInstance(ComponentIdentity cloneContextId, IComponent parentInstance);
		IComponent GetCloneInstance(Guid key);
		IComponent GetClonedInstanceParent(Guid key);
		ComponentIdentity GetContextId(Guid key);
		void RegisterConnectableEvent(IConnectableEvent connectableEvent);
		void UnregisterRemoteClone(Guid key);
		bool IsRegistered(IComponent instance);
		void ClearComponentBluePrints();
	}
}
