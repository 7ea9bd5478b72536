/*
 * Clones sited components from their stored XML blueprint and keeps track of every registered
 * clone tree. Each RegisterInstance call gives a root a Guid key and files it under the root's
 * unique id in a CloneContextRecord. Within that record, each key's KeyRecord maps site names to
 * the components of that tree, and reverse maps from component to key and from key to id serve the
 * lookups. Connectable events are stored by instance id, attached to matching components as they
 * are registered, and detached on UnregisterInstance. When Initialize finds a different broker,
 * lookups that miss here fall through to it, and calls for instances it owns are forwarded to it.
 * Initialize must run before CloneInstance or GetPrototype, since both use the component index
 * service it resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Torrovio.Core.Services;
using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation.Runtime
{
	/////////////////////////////////////////////////////////////////////////
	//
	// ClonedInstanceBroker
	//
	/// <summary>
	/// Current implementation that does not depdend on Serialization context
	/// and constructs all info and relationships between clone and source at
	/// immediately after build, instead of allowing deserialization performed 
	/// client side to perform these tasks.
	/// 
	/// Note about the lifespan of Cloned Instance Tables.  Cloned Instance 
	/// Tables should only live for the duration of a session and may be
	/// disposed of at execution completion.  In addition if a session is
	/// aborted and instance tables registered within the session should
	/// also be disposed.  The latter is currently not handled.  Note also
	/// that includeing or releasing instances within a client session 
	/// (as in the case of SmartCard's) is not permissible and would force 
	/// Cloned Instance relationships to be invalidated.  If this logic is
	/// to be supported in the future a SmartCard instance (a cloned
	/// instance) should include / register it's entire tree.
	/// </summary>
	/////////////////////////////////////////////////////////////////////////
	[Torrovio.RaltaRix.Service(typeof(IClonedInstanceBroker), Torrovio.RaltaRix.ServiceType.NonPersistent, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Automation | Torrovio.RaltaRix.SupportedContainers.Studio)]
  [Torrovio.RaltaRix.Service(typeof(RaltaRix.Services.ICloningService), Torrovio.RaltaRix.ServiceType.NonPersistent, Torrovio.RaltaRix.SupportedContainers.Design | Torrovio.RaltaRix.SupportedContainers.Automation | Torrovio.RaltaRix.SupportedContainers.Studio)]
	public class ClonedInstanceBroker : IClonedInstanceBroker, ICloningService, IAlternativeClonedInstanceBroker, IStartupInitialization
	{
		//////////////////////////////////////////////////////////////////////
		//
		// Private Fields
		//
		//////////////////////////////////////////////////////////////////////
		ClonedInstanceBroker							mAlternateBroker;
    /// <summary>
    /// Maps a registered root's unique id to the CloneContextRecord holding every key registered
    /// under that id; the entry is removed when its last key is unregistered.
    /// </summary>
    readonly Hashtable								mCloneContextRecFromIdHash = new Hashtable();
		/// <summary>
		/// Maps every component of a registered tree, root and descendants, to its registration
		/// key; IsRegistered and GetKey read only this map on the local side.
		/// </summary>
		readonly Hashtable								mKeyFromInstanceHash = new Hashtable();
		/// <summary>
		/// Maps a unique id to the ConnectableEvent list built by RegisterConnectableEvent; entries
		/// are only ever added here, never removed.
		/// </summary>
		readonly Hashtable								mEventListFromInstanceIdHash = new Hashtable();
		/// <summary>
		/// Maps a key straight to its context id, so GetContextId needs no scan of the context
		/// records.
		/// </summary>
		readonly Hashtable								mContextIdFromKeyHash = new Hashtable();
		/// <summary>
		/// Resolved in Initialize rather than in the constructor, so it is null until Initialize
		/// has run.
		/// </summary>
		IComponentIndexService						mComponentIndexService;
		readonly IServiceProvider				  mServiceProvider;
		private readonly IProjectContentService mProjectContentService;
		/// <summary>
		/// Blueprint cache: instance id to the XML string of that component's node; every read and
		/// write takes a lock on this dictionary.
		/// </summary>
		readonly Dictionary<ComponentIdentity, string>		mComponentBlueprints = new Dictionary<ComponentIdentity, string>();

    //////////////////////////////////////////////////////////////////////
    //
    // Constructor
    //
    //////////////////////////////////////////////////////////////////////
    public ClonedInstanceBroker(IServiceProvider serviceProvider, IProjectContentService projectContentService)
		{
			mServiceProvider = serviceProvider;
			mProjectContentService = projectContentService;
		}

    //////////////////////////////////////////////////////////////////////
    //
    // IStartupInitialization
    //
    //////////////////////////////////////////////////////////////////////
    public void Initialize()
    {
      // CloneInstance and GetPrototype depend on this service, so they only work after this
      // startup step.
      mComponentIndexService = mServiceProvider.GetService<IComponentIndexService>(true);
      // If the provider hands back this same object, no alternate is kept, which stops the
      // forwarding paths below from calling back into this broker.
      IAlternativeClonedInstanceBroker alt = mServiceProvider.GetService<IAlternativeClonedInstanceBroker>(false);
      //If there is an alternative broker and the alt is not this one
      if (alt != null && alt != (IAlternativeClonedInstanceBroker)this)
      {
        // The 'as' cast leaves mAlternateBroker null for an alternative of any other class, and
        // then nothing is ever delegated.
        mAlternateBroker = alt as ClonedInstanceBroker;
      }
    }

    /// <summary>
    /// Loads only the first element and its subtree into a new XDocument, skipping any declaration,
    /// comments or processing instructions before it; a null XmlResolver keeps external resources
    /// from being resolved, and whitespace-only nodes are dropped.
    /// </summary>
    private XDocument ParseDocument(string xml)
    {
      var reader = new System.Xml.XmlTextReader(new StringReader(xml))
                            {
                                Normalization = false,
                                WhitespaceHandling = WhitespaceHandling.None,
                                XmlResolver = null
                            };
      using (XmlReader x = reader)
      {
        // XNode.ReadFrom needs the reader positioned on a node, so this loop advances until the
        // first element and stops there.
        while (x.Read())
        {
          if (x.NodeType == XmlNodeType.Element)
            break;
        }
        XDocument document = new XDocument();
        // ReadFrom consumes the element and its subtree; anything after the root element is never
        // read.
        document.Add(XNode.ReadFrom(x));
        return document;
      }
    }

    /// <summary>
    /// Determines if a component is registered by checking isRegistered on this and all alternatives and setting registered to true on the first true.
    /// </summary>
    bool IsRegistered(IComponent instance, out bool registeredToAlternative)
    {
      // The alternate is asked through its public one-argument overload, which checks its own
      // alternate in turn, so the chain may be several brokers deep and any hit past this broker
      // reports registeredToAlternative as true.
      registeredToAlternative = false;
      //If this contains the instancd return true
      if (mKeyFromInstanceHash.ContainsKey(instance)) return true;
      //If this has an alternative and the alternative contains return true.
      if (mAlternateBroker != null && mAlternateBroker.IsRegistered(instance))
      {
        registeredToAlternative = true;
        return true;
      }
      return false;
    }

    //////////////////////////////////////////////////////////////////////
    //
    // Private Methods
    //
    //////////////////////////////////////////////////////////////////////
		void RegisterInstance(IComponent instance, bool lookForChildClones)
    {
      // Used for nested cloneable roots with lookForChildClones false, so each one gets its own
      // fresh key without starting another search below it.
      RegisterInstance(instance, Guid.NewGuid(), lookForChildClones);
    }
    
		Guid RegisterInstance(IComponent instance, Guid key, bool lookForChildClones)
    {
			// This id is the context id under which the instance and any other registrations with
			// the same id are grouped.
			ComponentIdentity instanceId = ClonedInstanceSite.GetUniqueId(instance);

			Diagnostic.TraceInfo(TraceCategory.CLONED_INSTANCE_BROKER, $"Registering instance - Name: {instance.Site.Name} ContextId: {instanceId} Key: {key}");

      // The empty id is rejected before any map is touched, so this failure leaves the broker
      // unchanged.
      if (instanceId == ComponentIdentity.Empty)
			{
				throw new BaseApplicationException("Instance's ContextID is Empty.");
			}

			// One CloneContextRecord is shared by all keys registered for the same id; it is
			// created the first time that id is seen.
			CloneContextRecord cloneContextRecord = mCloneContextRecFromIdHash[instanceId] as CloneContextRecord;
			if (cloneContextRecord == null)
			{
				cloneContextRecord = new CloneContextRecord(instanceId);
				mCloneContextRecFromIdHash.Add(instanceId, cloneContextRecord);
			}

			// The Hashtable indexer returns null for a missing key, so this test is false on a
			// first registration; a repeated key for the same id throws before anything is stored.
			if (cloneContextRecord.RecFromKeyHash[key] is KeyRecord)
			{
				throw new DuplicateKeyException($"Key: {key} has already been registered for ID: {instanceId}", instanceId, key);
			}

			// Instance holds the registered root; the name map is filled by
			// PopulateInstanceFromNameHash just below.
			var keyRecord = new KeyRecord {Instance = instance};
			cloneContextRecord.RecFromKeyHash.Add(key, keyRecord);
			// This reverse entry is what lets GetContextId and GetCloneInstance(Guid) work from
			// the key alone.
			mContextIdFromKeyHash.Add(key, instanceId);
			
			//Populate the hierachyHash
      PopulateInstanceFromNameHash(instance, key, keyRecord.InstanceFromNameHash);

      //Handle nested clones (Typically added to handle SmartAutomations).
      if (lookForChildClones)
      {
        // Each cloneable descendant is registered under its own id with a new key. Because this
        // runs after the outer tree was populated, any component reached by both walks ends up
        // with the nested key in mKeyFromInstanceHash, since the later indexer write wins.
        foreach (IComponent child in HierarchyHelper.GetAllChildren(instance))
        {
          if (HierarchyHelper.IsCloneableRoot(child))
          {
            RegisterInstance(child, false);
          }
        }
      }

			return key;
		}

    /// <summary>
    /// Pairs each prototype component with the clone component that has the same site name, runs
    /// the clone's post-deserialization hooks with that prototype, and then copies the prototype's
    /// unique id onto the clone's site.
    /// </summary>
    private void SyncInstanceIds(IComponent clonedComp, IComponent prototypeComp)
    {
      //Store the components of the clone in a hash by name
      Hashtable cloneHierarchyHash = new Hashtable();
      // Site names must be unique across each tree, since PopulateHierarchyHash uses
      // Hashtable.Add, which throws on a repeated name.
      PopulateHierarchyHash(clonedComp, cloneHierarchyHash);

      //Store the components of the prototype by name
      Hashtable prototypeHierarchyHash = new Hashtable();
      PopulateHierarchyHash(prototypeComp, prototypeHierarchyHash);

      foreach (IComponent proto in prototypeHierarchyHash.Values)
      {
        IComponent eachClone = (IComponent)cloneHierarchyHash[proto.Site.Name];
        
        // A prototype part with no same-named clone part is skipped, and clone parts with no
        // prototype match keep the id they were deserialized with.
        if(eachClone == null)
        {
          continue;
        }

        // The hooks run before the id is overwritten, so during them the clone still carries its
        // deserialized id.
        IPostDeserialization postDeserializable = eachClone as IPostDeserialization;
        if (postDeserializable != null)
          postDeserializable.OnDeserializationComplete(proto);

        // The id copy that follows casts the clone's site to ClonedInstanceSite, which throws
        // InvalidCastException for any other site type.
        IDynamicMemberProvider dynamicMemberProvider = eachClone as IDynamicMemberProvider;
        if (dynamicMemberProvider != null)
          dynamicMemberProvider.DynamicMembers.OnDeserializationComplete(proto);

        //Sync ids
        ((ClonedInstanceSite)eachClone.Site).UniqueId = ClonedInstanceSite.GetUniqueId(proto);
      }
    }

    /// <summary>
    /// Depth-first walk over HierarchyHelper.GetControlList, recording each component by its site
    /// name.
    /// </summary>
    private void PopulateHierarchyHash(IComponent comp, Hashtable hash)
    {
      hash.Add(comp.Site.Name, comp);
      IList controls = HierarchyHelper.GetControlList(comp);
      if (controls != null)
      {
        foreach (IComponent control in controls)
        {
          PopulateHierarchyHash(control, hash);
        }
      }
      return;
    }

		/// <summary>
		/// Same walk as PopulateHierarchyHash, but it also records the key for every component and
		/// attaches any events stored earlier for that component's unique id, so an event
		/// registered before a clone exists is hooked up when the clone is registered.
		/// </summary>
		private void PopulateInstanceFromNameHash(IComponent comp, Guid key, Hashtable instanceFromNameHash)
		{
			// Names must be unique within one registered tree, because Hashtable.Add throws on a
			// repeated name.
			instanceFromNameHash.Add(comp.Site.Name, comp);

			//Additionally populate the event hash (for id's)  to support 
			//events queried to be reentrant for SmartCard/Automation associations.
			mKeyFromInstanceHash[comp] = key;
			// Events are matched by each component's own unique id. After SyncInstanceIds, a clone
			// built by CloneInstance carries its prototype's ids and so picks up events registered
			// for the prototype.
			ComponentIdentity id = ClonedInstanceSite.GetUniqueId(comp);

			ArrayList eventList = mEventListFromInstanceIdHash[id] as ArrayList;
			if (eventList != null)
			{
				foreach (ConnectableEvent eventHost in eventList)
				{
					eventHost.AttachToInstanceEvent(comp);
				}
			}

			IList controls = HierarchyHelper.GetControlList(comp);
			if (controls != null)
			{
				foreach (IComponent control in controls)
				{
					PopulateInstanceFromNameHash(control, key, instanceFromNameHash);
				}
			}
			return;
		}

    /// <summary>
    /// Attempt to find CloneContextRecord by ContextId.
    /// If successful, return it.
    /// Else if this has an alternative, try to find the CloneContextRecord on the alternative.
    /// If can't be found on any, throw.
    /// </summary>
    private CloneContextRecord GetCloneContextRecord(ComponentIdentity instanceId)
    {
      //first check in this
      CloneContextRecord rec = mCloneContextRecFromIdHash[instanceId] as CloneContextRecord;
      // A miss in the alternate throws from inside the alternate, so the NotRegisteredException
      // comes from the last broker in the chain.
      if (rec != null) return rec;
      //else second check if there's an alternative and if so attempt to get it from the alt.
      if (mAlternateBroker != null) return mAlternateBroker.GetCloneContextRecord(instanceId);
      //else throw
      throw new NotRegisteredException($"CloneContextId: {instanceId} has not been registered.", instanceId, null);
    }

    /// <summary>
    /// Attempt to find the the cloneContextRecord by Key.
    /// If successful, return it.
    /// Else if this has an alternative, attempt to find it on the alternative.
    /// If not found, return null.
    /// </summary>
    private CloneContextRecord GetCloneContextRecord(Guid key, out bool registeredToAlternative)
    {
      // Linear scan over every context record, since mContextIdFromKeyHash is not consulted here;
      // the cost grows with the number of registered ids.
      foreach (CloneContextRecord rec in mCloneContextRecFromIdHash.Values)
      {
        if (rec.RecFromKeyHash.ContainsKey(key))
        {
          registeredToAlternative = false;
          return rec;
        }	
      }
      
      //else
      if (mAlternateBroker != null)
      {
        // The alternate's own flag is discarded: any hit from an alternate, however deep, reports
        // true, and callers then forward to mAlternateBroker, which repeats the search.
        var rec = mAlternateBroker.GetCloneContextRecord(key, out _);
        registeredToAlternative = rec != null;
        return rec;
      }

      registeredToAlternative = false;
      return null;
    }

		/// <summary>
		/// Throws NotRegisteredException rather than returning null, so callers can use the result
		/// without checking it.
		/// </summary>
		KeyRecord GetKeyRecord(CloneContextRecord cloneContextRecord, object key)
		{
			KeyRecord keyRecord = cloneContextRecord.RecFromKeyHash[key] as KeyRecord;
			if (keyRecord == null)
			{
				throw new NotRegisteredException($"Key has not been registered for InstanceId: {cloneContextRecord.CloneContextId}.", cloneContextRecord.CloneContextId, key);
			}
			return keyRecord;
		}

		//////////////////////////////////////////////////////////////////////
		//
		// Public Methods
		//
		//////////////////////////////////////////////////////////////////////
		#region IClonedInstanceBroker implementation

    /// <summary>
    /// Bulk registration for performance increases.  Cms may call this method on design components
    /// at initialization time and call EndUpdate() when done.
    /// </summary>
		public void BeginUpdate()
		{
		}

		/// <summary>
		/// Registration takes effect immediately in RegisterInstance whether or not BeginUpdate and
		/// EndUpdate bracket the calls.
		/// </summary>
		public void EndUpdate()
		{
		}

		/// <summary>
		/// Finds the prototype in the component index, builds a new object from its cached
		/// blueprint, aligns names and ids with the prototype, then runs the clone hook and host
		/// sync. The clone is not registered here; RegisterInstance must be called separately to
		/// make it findable by key.
		/// </summary>
		public IComponent CloneInstance(ComponentIdentity instanceId)
		{
			// Checked before the component index is used, so a null id fails with
			// ArgumentNullException instead of a failed lookup.
			if (instanceId == null) 
			{
				throw new ArgumentNullException("instanceId");
			}

      //Get the context component that should correspond to it's unique id from the component index
      //This is okay for alternative cloned instance brokers, as specified above only the idservice
      //for the project being opened should contain the correct instance.
      IComponent instance = mComponentIndexService.GetInstance(instanceId);
      // The prototype comes from the component index service only; the alternate broker plays no
      // part in finding it.
      if (instance == null)
        throw new NullReferenceException($"Could not find instance for ID: {instanceId}");
      
      //Get the root.  If there is none, throw.
      IDesignComponent designComponent = HierarchyHelper.GetDesignComponentForInstance(instance);
			if (designComponent == null)
			{
				throw new NullReferenceException($"Instance {instance} does not have a Design Component in its parent tree");
			}

			//If the instance does not have a ISite is doesn't make sense to go any further.
			if (instance.Site == null)
			{
				throw new NullReferenceException($"Component {instance} must be sited.");
			}

			//Get the blueprint and registered it in the publicly exposed (singleton) blueprint caching mechanism.
			XPathNavigator navigator = RegisterCloneBlueprint(instance);

			//Create the serializationList to allow the deserialization mechanism to create the root instance.
			var serializationList = new CloneComponentCreator(instance.Site, designComponent);

			//A componenent deserializer is a deserializer that can be used to deserialze a particular
			//type of object.  If absent, the ObjectSpace should deserialize all properties / event and 
			//attempts to serialize type for which an overloaded static ReadObject method is not defined
			//using the ObjectSpace grammar.  If type has absent
			//deserializes legacy RaltaRix Design component
			object innerObject = Serializer.ReadObject(navigator, false, serializationList, instance.Site);
			// A null result and a non-component result raise different exceptions, so a failed
			// build can be told apart from a wrong type.
			if (innerObject == null)
			{
				throw new NullReferenceException("Cloned object was not successfully created.");
			}

			IComponent clonedComp = innerObject as IComponent;
			if (clonedComp == null)
			{
				throw new InvalidCastException("Cloned object must be IComponent.");
			}

			// Runs before OnCloneDeserialized, so that hook sees clone parts that already carry
			// the prototype's ids.
			SyncInstanceIds(clonedComp, instance);

      //Sync clone algorithm must have children processed before the process actually uses the hash. We can just set
      //the result afterwards.

      // sync the Result (and others)
	    IPostCloneDeserialization postCloneDeserialization = innerObject as IPostCloneDeserialization;
      // The null-conditional operator skips this hook for clone types that do not implement it.
      postCloneDeserialization?.OnCloneDeserialized(instance);

			//sync up the apis
			IConnectableHost originalHost = instance as IConnectableHost;
	    if (originalHost != null)
	    {
				// Hard cast: when the prototype is a connectable host, the clone built from its
				// blueprint must be one too, or an InvalidCastException is thrown here.
				IConnectableHost clonedHost = (IConnectableHost)innerObject;
				originalHost.SyncChildHostsAndResult(clonedHost);
			}

    	// This is the same object as clonedComp.
    	return innerObject as IComponent;
		}

    /// <summary>
    /// Returns an XPath navigator over the control's XML node. Instances owned by the alternate are
    /// served by the alternate and its cache. Otherwise a cached string is reparsed; on a miss the
    /// node is taken from the parent's stored content, or, in design mode only, produced by
    /// serializing the control, and the result is cached.
    /// </summary>
    public XPathNavigator RegisterCloneBlueprint(IComponent control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }

      //return the blueprint for the control that is registered  to the alternative			
      if (IsRegistered(control, out var registeredToAlternative) && registeredToAlternative)
      {
        return mAlternateBroker.RegisterCloneBlueprint(control);
      }

      // ParentId selects the stored content to read and ChildId selects the element inside it;
      // both are used below.
      ComponentIdentity instanceId = control.GetUniqueId();

      // The whole build runs under the lock, so two threads asking for the same id cannot both
      // reach the Dictionary.Add below, which would throw on the second.
      lock (mComponentBlueprints)
      {
        string blueprint;

        if (mComponentBlueprints.TryGetValue(instanceId, out blueprint))
        {
          Diagnostic.TraceVerbose(TraceCategory.CLONED_INSTANCE_BROKER,
            $"Returning cached blueprint for instance id: '{instanceId}'");
          // Each cache hit gets a new XPathDocument, so callers never share a navigator or its
          // position.
          using (StringReader sr = new StringReader(blueprint))
          {
            XPathDocument doc = new XPathDocument(sr);
            return doc.CreateNavigator();
          }
        }

        Diagnostic.TraceVerbose(TraceCategory.CLONED_INSTANCE_BROKER, $"Creating blueprint for instance id: '{instanceId}'");

        //Get the design component xml
        string content = mProjectContentService.GetContentById(instanceId.ParentId.ToString());

        //Wrap it in design component xml i.e. <?xml version="1.0" encoding="utf-8"?><DesignComponent ...
        XDocument document = ParseDocument(content);

        //Get the component node whose name is the full name of the component (i.e namespace + class name)
        //Also, contain the current instance id
        XElement designComponentNode = document.Descendants().Single(e => e.Name.LocalName == "Component");
        if (designComponentNode == null)
        {
          throw new ApplicationException($"Design component xml does not have a component node. Id: {instanceId.ParentId}");
        }
        // A node matches only if both its Id attribute equals the ChildId string and its local
        // name equals the control's runtime type full name; for example, type A.B.Button with a
        // ChildId that prints as 7 matches <A.B.Button Id="7">.
        XNode componentNode = designComponentNode.Descendants().FirstOrDefault(e => (e.Attribute("Id")?.Value == instanceId.ChildId.ToString() && e.Name.LocalName == control.GetType().FullName));

        //If we don't find it, try generating xml for it.
        //There are a few seems cases that can lead to this happening.
        //One is if a control is added to a dynamic composite behavior but
        //is not part of the design process.  Locating these controls
        //use typically subclass of IInstanceFactory that delegates creation
        //to an existing list control that might attach it to a dynamic list well
        //after design.  These controls also are normally not subject to design time
        //off screen guide persistance.  The second case is if a control is created
        //and added using the opps add setting property in code by the zipper algorithm.
        if (componentNode == null)
        {
          if (control.Site == null)
          {
            throw new ApplicationException($"Component with Id: '{instanceId}' is not sited.");
          }

          // At runtime a missing node is an error; the serialization fallback below is only taken
          // in design mode.
          if (!control.Site.DesignMode)
          {
            throw new ApplicationException($"Could not find node for component with Id: '{instanceId}' at runtime.");
          }

          IDesignComponent designComponent = control.GetDesignComponentForInstance();
          // Serializes the control's current in-memory state, so for such controls the cached
          // blueprint reflects the control as it was at the first request.
          XmlNode newNode = Serializer.WriteObject(control,
                                                   true,
                                                   new SerializerWriteData(designComponent.Site,
                                                                           new XmlDocument(),
                                                                           true,
                                                                           designComponent,
                                                                           designComponent.Site.Container));
          // Reparsed through OuterXml so that both branches yield an XNode that can be written and
          // navigated in the same way.
          componentNode = ParseDocument(newNode.OuterXml);
        }

        if (componentNode == null)
        {
          throw new ApplicationException($"Could not create blueprint for component with Id: '{instanceId}'.");
        }

        // Only the component subtree is written to the string; this string is what later cache
        // hits reparse.
        using (StringWriter sw = new StringWriter())
        {
          using (XmlTextWriter xtw = new XmlTextWriter(sw))
          {
            componentNode.WriteTo(xtw);
            sw.Flush();
          }

          blueprint = sw.ToString();
        }

        Diagnostic.TraceVerbose(TraceCategory.CLONED_INSTANCE_BROKER, $"Adding blueprint for instance id: '{instanceId}'");
        // Once added, the entry is served until ClearComponentBluePrints empties the cache.
        mComponentBlueprints.Add(instanceId, blueprint);

        //return the navigator
        return componentNode.CreateNavigator();
      }
    }
		
		/// <summary>
		/// The public overload always searches for nested cloneable roots and registers each one
		/// under its own key.
		/// </summary>
		public Guid RegisterInstance(IComponent instance)
		{
			return RegisterInstance(instance, Guid.NewGuid(), true);
		}

    /// <summary>
    /// Returns Guid.Empty when neither this broker nor any alternate knows the instance; this
    /// method never throws.
    /// </summary>
    public Guid GetKey(IComponent instance)
    {
      object key = mKeyFromInstanceHash[instance];
      if (key != null) return (Guid)key;
      
      if (mAlternateBroker != null)
        return mAlternateBroker.GetKey(instance);

      return Guid.Empty;
    }

    /// <summary>
    /// Attempt to get the IComponent by CloneContextId, Name and Key.
    /// </summary>
    /// <param name="cloneContextId">ContextId.</param>
    /// <param name="name">Name.</param>
    /// <param name="key">Clone key.</param>
    /// <returns>IComponent.</returns>
		public IComponent GetInstance(ComponentIdentity cloneContextId, string name, Guid key)
		{
			// Throws NotRegisteredException if the id is unknown in the whole chain, and
			// GetKeyRecord throws if the key is not under that id.
			CloneContextRecord cloneContextRecord = GetCloneContextRecord(cloneContextId);
			KeyRecord keyRecord = GetKeyRecord(cloneContextRecord, key);

      // The name is looked up only within the tree registered under this one key.
      if (keyRecord.InstanceFromNameHash[name] is IComponent ic) return ic;

      //else
      throw new NotRegisteredException($"No component named: {name} for been registered for this key on InstanceID: {cloneContextId}", cloneContextId, key);
		}

		/// <summary>
		/// Returns, for every key registered under the component's context id, the component with
		/// the same site name in that key's tree, giving one entry per registered copy; the order
		/// follows Hashtable enumeration, not registration order.
		/// </summary>
		public IComponent[] GetClones(IComponent component)
		{
			//Get the context id for the component.
			ComponentIdentity id = component.GetCloneContextId();
			
			CloneContextRecord cloneContextRecord = GetCloneContextRecord(id);

			var list = new ArrayList();
			foreach (KeyRecord record in cloneContextRecord.RecFromKeyHash.Values)
			{
				if (record.InstanceFromNameHash[component.Site.Name] is IComponent ic)
				{
					list.Add(ic);
				}
			}
			
			return (IComponent[])list.ToArray(typeof(IComponent));
		}

		public void RegisterConnectableEvent(IConnectableEvent connectableEvent)
		{
			if (connectableEvent == null)
			{
				throw new ArgumentNullException();
			}

			// Only events whose instance type carries ProvidesKeyAttribute with ClonesFireEvents
			// true are stored; all others are ignored without error.
			RaltaRix.Design.ProvidesKeyAttribute attribute = HierarchyHelper.GetSingleAttribute(connectableEvent.InstanceType, typeof(RaltaRix.Design.ProvidesKeyAttribute), true) as RaltaRix.Design.ProvidesKeyAttribute;

			if (attribute == null)
			{
				return;
			}

			if (attribute.ClonesFireEvents == false)
			{
				return;
			}

			// Stored events are attached only during later registrations; components already
			// registered are not attached by this call.
			ArrayList eventList = mEventListFromInstanceIdHash[connectableEvent.InstanceUniqueId] as ArrayList;
			if (eventList == null)
			{
				eventList = new ArrayList();
				mEventListFromInstanceIdHash.Add(connectableEvent.InstanceUniqueId, eventList);
			}
			eventList.Add(connectableEvent);
		}

		public void UnregisterRemoteClone(Guid key)
		{
			// The context record is found by scanning for the key; an unknown key makes this
			// method return without doing anything.
			CloneContextRecord cloneContextRecord = GetCloneContextRecord(key, out bool registeredToAlternative);

			if (cloneContextRecord == null)
			{
				return;
			}
			// The alternate repeats the search and then removes the key from its own maps.
			if (registeredToAlternative)
			{
				mAlternateBroker.UnregisterRemoteClone(key);
				return;
			}

			Diagnostic.TraceInfo(TraceCategory.CLONED_INSTANCE_BROKER, "Unregistering remote instance. ContextID: " + cloneContextRecord.CloneContextId);

			KeyRecord keyRecord = GetKeyRecord(cloneContextRecord, key);
			foreach (IComponent component in keyRecord.InstanceFromNameHash.Values)
			{
				mKeyFromInstanceHash.Remove(component);
			}
			cloneContextRecord.RecFromKeyHash.Remove(key);
			// The context record is dropped with its last key, after which GetCloneContextRecord
			// for that id throws.
			if (cloneContextRecord.RecFromKeyHash.Count == 0)
			{
				mCloneContextRecFromIdHash.Remove(cloneContextRecord.CloneContextId);
			}

			mContextIdFromKeyHash.Remove(key);
		}

		/// <summary>
		/// The record is found by the instance's own unique id, so this expects the root that was
		/// passed to RegisterInstance, not a descendant of it.
		/// </summary>
		public void UnregisterInstance(IComponent instance)
		{
      if (IsRegistered(instance, out bool registeredToAlternative) && registeredToAlternative)
      {
        mAlternateBroker.UnregisterInstance(instance);
				return;
			}

			var instanceId = ClonedInstanceSite.GetUniqueId(instance);
			CloneContextRecord cloneContextRecord = GetCloneContextRecord(instanceId);

			Diagnostic.TraceInfo(TraceCategory.CLONED_INSTANCE_BROKER, $"Unregistering instance. ContextID: {cloneContextRecord.CloneContextId}");
      
      // For an unknown instance this gives Guid.Empty, and GetKeyRecord then throws
      // NotRegisteredException.
      Guid key = GetKey(instance);

			KeyRecord keyRecord = GetKeyRecord(cloneContextRecord, key);
			foreach (IComponent component in keyRecord.InstanceFromNameHash.Values)
			{
				mKeyFromInstanceHash.Remove(component);
				ComponentIdentity id = ClonedInstanceSite.GetUniqueId(component);
				ArrayList eventList = mEventListFromInstanceIdHash[id] as ArrayList;
				if (eventList != null)
				{
					foreach (ConnectableEvent eventHost in eventList)
					{
						// Mirrors the attach in PopulateInstanceFromNameHash, covering every
						// component of the tree.
						eventHost.DetachFromInstanceEvent(component);
					}
				}
			}
			cloneContextRecord.RecFromKeyHash.Remove(key);
			if (cloneContextRecord.RecFromKeyHash.Count == 0)
			{
				mCloneContextRecFromIdHash.Remove(cloneContextRecord.CloneContextId);
			}

			mContextIdFromKeyHash.Remove(key);
		}

    /// <summary>
    /// The prototype is read from the component index service, not from this broker's registration
    /// maps.
    /// </summary>
    public IComponent GetPrototype(ComponentIdentity cloneContextId)
    {
      IComponent instance = mComponentIndexService.GetInstance(cloneContextId);
      if (instance == null) throw new NullReferenceException($"Could not get Prototype for CloneContextId: {cloneContextId}");
      return instance;
    }

    /// <summary>
    /// Returns Guid.Empty if the prototype was never registered with any broker in the chain.
    /// </summary>
    public Guid GetPrototypeKey(ComponentIdentity cloneContextId)
    {
      IComponent instance = GetPrototype(cloneContextId);
      return GetKey(instance);
    }

		/// <summary>
		/// With a null parent the prototype itself is returned. Otherwise it returns the first
		/// registered root for which HierarchyHelper.IsDescendant(parentInstance, root) is true, or
		/// null when none is; with several matches, Hashtable order decides.
		/// </summary>
		public IComponent GetCloneInstance(ComponentIdentity cloneContextId, IComponent parentInstance)
		{
			if (parentInstance == null)
			{
        //Fix for OWES-14682: When ran on a SmartAutomation fails with an unhandled exception: 
        //SourceInstance cannot be null: at RaltaRix.Automation.Runtime.ClonedInstanceBroker.GetCloneInstance(ComponentIdentity cloneContextId, IComponent parentInstance) 
        //at RaltaRix.Request.Model.BrokerModel.DeserializeRequest(Byte[] requestFormatter) 
        //at RaltaRix.Request.Model.AutomationRequestModel.DeserializeRequest[TRequest,TResponse](IServiceProvider service, String projectType, String projectName)
        return GetPrototype(cloneContextId);
      }

			CloneContextRecord cloneContextRecord = GetCloneContextRecord(cloneContextId);

			IComponent clroRoot = null;

			//Naive implementation for now.  Ideally you might want to decorate the root components differently
			foreach (KeyRecord keyRec in cloneContextRecord.RecFromKeyHash.Values)
			{
				if (HierarchyHelper.IsDescendant(parentInstance, keyRec.Instance))
				{
					clroRoot = (IComponent)keyRec.Instance;
					break;
				}
			}

			return clroRoot;
		}

		public IComponent GetCloneInstance(Guid key)
		{
			// An unknown key throws from GetContextId before any record is read.
			ComponentIdentity cloneContextId = GetContextId(key);
			CloneContextRecord cloneContextRecord = GetCloneContextRecord(cloneContextId);
			KeyRecord keyRecord = GetKeyRecord(cloneContextRecord, key);
			return keyRecord.Instance;
		}

    /// <summary>
    /// Starts from the clone's parent and walks upward, returning the nearest cloneable root above
    /// it, or null when none exists; the clone itself is never returned.
    /// </summary>
    public IComponent GetClonedInstanceParent(Guid key)
		{
			ComponentIdentity cloneContextId = GetContextId(key);
			IComponent cloneInstance = GetCloneInstance(key);

			if (cloneInstance == null)
      {
        throw new NullReferenceException($"Could not get component reference for CloneContextId: {cloneContextId} Key: {key}");
      }

      IComponent clonedRoot = null;

			for (IComponent comp = HierarchyHelper.GetParent(cloneInstance); comp != null; comp = HierarchyHelper.GetParent(comp))
			{
        if (HierarchyHelper.IsCloneableRoot(comp))
        {
          clonedRoot = comp;
          break;
        }
			}

      return clonedRoot;
		}

		/// <summary>
		/// Checks this broker first, then the alternate chain; a key unknown to all of them raises
		/// NullReferenceException.
		/// </summary>
		public ComponentIdentity GetContextId(Guid key)
		{
      if (mContextIdFromKeyHash.ContainsKey(key))
			{
				return (ComponentIdentity)mContextIdFromKeyHash[key];
			}

      //else
      if (mAlternateBroker != null)
      {
        return mAlternateBroker.GetContextId(key);
      }

      //else
			throw new NullReferenceException($"Unable to find ContextId for key: {key}");
		}

    /// <summary>
    /// Explicit site implementation checker.
    /// </summary>
    public bool IsRegistered(IComponent instance)
    {
      return IsRegistered(instance, out _);
    }

    /// <summary>
    /// Only this broker's cache is cleared; the next request rebuilds the blueprint from project
    /// content, and an alternate's cache is left as it is.
    /// </summary>
    public void ClearComponentBluePrints()
    {
      lock (mComponentBlueprints)
      {
        mComponentBlueprints.Clear();
      }
    }

		#endregion

		#region KeyRecord
		//////////////////////////////////////////////////////////////////////
		//
		// KeyRecord and CloneContextRecord
		//
		// KeyRecords and CloneContextRecords 
		// wrap hash objects and cache information about instance and hierachies.
    //
		//////////////////////////////////////////////////////////////////////
		class KeyRecord
		{
			/// <summary>
			/// Maps site names to every component reached by GetControlList from the root,
			/// including the root.
			/// </summary>
			public Hashtable								InstanceFromNameHash { get; } = new Hashtable();
			public IComponent									Instance { get; set; }
		}
		#endregion

		#region CloneContextRecord
		/// <summary>
		/// Holds every key registered under one context id; RecFromKeyHash maps each Guid key to
		/// its KeyRecord.
		/// </summary>
		class CloneContextRecord
		{
			public CloneContextRecord(ComponentIdentity cloneContextId)
			{
				CloneContextId = cloneContextId;
			}
			
			public ComponentIdentity						CloneContextId { get; }
      public Hashtable								    RecFromKeyHash { get; } = new Hashtable();
    }
		#endregion
	}
}
