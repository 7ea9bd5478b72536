/*
 * Resolves ids sent by remote callers into live objects, and objects back into ids. An id that
 * starts with the remote service prefix is treated as a type name and resolved through the DI
 * provider. Any other id is looked up first in a locked local map of proxies registered through
 * Add. If it is not there, the method waits for the runtime to reach Started and then asks the
 * component dictionary. The reverse lookup tries the component's unique id first and then scans
 * the local map.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services;

[Service(typeof(IServerObjectDictionary), ServiceType.Singleton, SupportedContainers.Owned)]
public class ContextServerDictionary : IServerObjectDictionary
{
    private readonly IComponentDictionaryService mComponentDictionary;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly ITypeResolutionService mTypeResolutionService;
    private readonly IRuntimeStatusService mRuntimeStatusService;
    private readonly IDIProvider mDIProvider;
    /// <summary>
    /// Holds only the instances registered through Add. Every access locks on this dictionary
    /// itself, so Add, Remove, Get and the reverse lookups can run from several threads.
    /// </summary>
    private readonly Dictionary<string, object> mChildProxyDictionary = new();

    public event EventHandler<ServerObjectEventArgs>? ObjectRemoved;

    public ContextServerDictionary(IComponentDictionaryService componentDictionary,
        IComponentInfoService componentInfoService, ITypeResolutionService typeResolutionService,
        IRuntimeStatusService runtimeStatusService, IDIProvider diProvider)
    {
        mComponentDictionary = componentDictionary;
        mComponentInfoService = componentInfoService;
        mTypeResolutionService = typeResolutionService;
        mRuntimeStatusService = runtimeStatusService;
        mDIProvider = diProvider;
    }

    /// <summary>
    /// Counts only the local proxies, not services or components that Get can also return.
    /// </summary>
    public int Count
    {
        get
        {
            lock (mChildProxyDictionary)
            {
                return mChildProxyDictionary.Count;
            }
        }
    }

    public int AcquiredCount => 0;

    public bool Acquire(
        string objectId,
        string proxyId,
        string clientId)
    {
        if (string.IsNullOrWhiteSpace(objectId))
        {
            throw new ArgumentNullException(nameof(objectId));
        }

        // The prefix match ignores case. A service id succeeds only if the text after the prefix
        // resolves to a type; no instance is created here.
        if (objectId.StartsWith(CitrixConsts.REMOTE_SERVICE_PREFIX, StringComparison.OrdinalIgnoreCase))
        {
            var serviceType = GetServiceType(objectId);

            return serviceType != null;
        }

        //if not a service try as a member

        lock (mChildProxyDictionary)
        {
            // Local proxies are checked before the wait below, so they resolve even before the
            // runtime has started.
            if (mChildProxyDictionary.ContainsKey(objectId))
            {
                return true;
            }
        }

        // Component lookups happen only after the runtime reports Started, so this call can block
        // the caller until then.
        mRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);

        var id = new ComponentIdentity(objectId);

        return mComponentDictionary.TryGet(id, out _);
    }

    public void Release(string objectId, string proxyId, string clientId)
    {
    }

    public void Add(string objectId, object objectInstance, bool registered)
    {
        if (string.IsNullOrWhiteSpace(objectId))
        {
            throw new ArgumentNullException(nameof(objectId));
        }

        if (objectInstance == null)
        {
            throw new ArgumentNullException(nameof(objectInstance));
        }

        lock (mChildProxyDictionary)
        {
            // Dictionary.Add throws ArgumentException for an id that is already present, so an id
            // can be registered again only after Remove or ForceClear.
            mChildProxyDictionary.Add(objectId, objectInstance);
        }
    }

    public bool Remove(string objectId)
    {
        if (string.IsNullOrWhiteSpace(objectId))
        {
            throw new ArgumentNullException(nameof(objectId));
        }

        lock (mChildProxyDictionary)
        {
            // Returns false when the id was never added; it does not affect services or
            // components.
            return mChildProxyDictionary.Remove(objectId);
        }
    }

    public void RemoveClientReferences(string clientId)
    {
    }

    public void ForceClear()
    {
        lock (mChildProxyDictionary)
        {
            // Empties only the local proxies; components and DI services stay reachable through
            // Get.
            mChildProxyDictionary.Clear();
        }
    }

    public object? Get(string objectId)
    {
        return Get(objectId, false);
    }

    public object? Get(string objectId, bool throwError)
    {
        if (string.IsNullOrWhiteSpace(objectId))
        {
            throw new ArgumentNullException(nameof(objectId));
        }

        if (objectId.StartsWith(CitrixConsts.REMOTE_SERVICE_PREFIX, StringComparison.OrdinalIgnoreCase))
        {
            var serviceType = GetServiceType(objectId);
            // An unresolvable type name always throws, even when throwError is false; only a
            // missing instance follows throwError.
            if (serviceType == null)
            {
                throw new ApplicationException($"Unable to resolve service type from ObjectId: '{objectId}'");
            }

            // When the type resolves but no instance exists and throwError is false, null is
            // returned.
            var service = mDIProvider.TryGetInstance(serviceType);

            if (service == null && throwError)
            {
                throw new ApplicationException($"Unable to get service: '{serviceType.FullName}'");
            }

            return service;
        }

        //if not a service try as a member

        lock (mChildProxyDictionary)
        {
            // A local proxy wins over a component with the same id, because the component
            // dictionary is not consulted once this finds a match.
            if (mChildProxyDictionary.TryGetValue(objectId, out var proxy))
            {
                return proxy;
            }
        }

        mRuntimeStatusService.WaitForStatus(RuntimeStatus.Started);

        var id = new ComponentIdentity(objectId);

        // throwError is passed on, so the component dictionary decides between null and an
        // exception.
        return mComponentDictionary.Get(id, throwError);
    }

    public bool TryGetId(
        object obj,
        out string? objectId)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        // A component that has a unique id is reported by that id, and the local map is not
        // searched for it.
        if (obj is IComponent component && mComponentInfoService.TryGetUniqueId(component, out var uniqueId))
        {
            objectId = uniqueId.ToString();

            return true;
        }


        lock (mChildProxyDictionary)
        {
            // This is a linear scan using reference equality. If one instance was added under
            // several ids, the first key in enumeration order is returned.
            var proxyMatches = mChildProxyDictionary.Where(kvp => kvp.Value == obj);

            if (proxyMatches.Any())
            {
                objectId = proxyMatches.First().Key;

                return true;
            }
        }

        objectId = null;

        return false;
    }

    public bool Contains(
        object obj)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        lock (mChildProxyDictionary)
        {
            // Values.Contains uses the default equality comparer, so an object that overrides
            // Equals can match here even where TryGetId's reference check would not.
            return mChildProxyDictionary.Values.Contains(obj);
        }
    }

    private Type? GetServiceType(string objectId)
    {
        // The range drops the prefix, so everything after it is passed on as the type name. With
        // throwOnError false, an unknown name gives null instead of an exception.
        var typeName = objectId[CitrixConsts.REMOTE_SERVICE_PREFIX.Length..].ToString();

        return mTypeResolutionService.GetType(typeName, false);
    }
}
