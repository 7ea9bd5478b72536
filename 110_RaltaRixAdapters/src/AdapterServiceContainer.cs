/*
 * Wraps a parent IServiceContainer for one adapter and keeps a local cache of service instances
 * plus creator callbacks that have not run yet. The constructor fetches the SERVICE_TYPES services
 * from the parent up front. GetService looks in the cache first. It then runs a pending callback
 * once and publishes the result to the parent, and finally asks the parent and caches whatever
 * comes back. Writes to the maps go through mSyncObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Utils;
namespace RaltaRix.Adapters;

internal class AdapterServiceContainer : IServiceContainer, IServiceProvider, IDisposable
{
  private IAdapter mAdapter;
  private IServiceContainer mContainer;
  /// <summary>
  /// Fetched from the parent in the constructor; each must be present there unless the adapter is
  /// in build mode.
  /// </summary>
  private readonly System.Type[] SERVICE_TYPES =
    [
      typeof (ITypeResolutionService),
      typeof (RaltaRix.TypeManagement.IExtendedTypeResolutionService),
      typeof (RaltaRix.Design.IComponentIndexService)
    ];
  private readonly System.Type[] UNSUPPORTED_SERVICES = [typeof (IInheritanceService)];
  /// <summary>
  /// Hashtable returns null for a missing key, and GetService treats that the same as an unresolved
  /// service.
  /// </summary>
  private System.Collections.Hashtable mServiceFromType;
  private Dictionary<System.Type, ServiceInfo> mServiceInfoFromType;
  private List<System.Type> mUnsupportedServices;
  private object mSyncObject;

  public AdapterServiceContainer(IAdapter adapter, IServiceContainer container)
  {
    if (adapter == null)
      throw new ArgumentNullException(nameof (adapter), "Adapter cannot be null.");
    if (container == null)
      throw new ArgumentNullException(nameof (container), "Container cannot be null.");
    this.mAdapter = adapter;
    this.mContainer = container;
    this.mSyncObject = new object();
    this.mServiceFromType = new System.Collections.Hashtable(20);
    this.mServiceInfoFromType = new Dictionary<System.Type, ServiceInfo>();
    this.mUnsupportedServices = new List<System.Type>(this.UNSUPPORTED_SERVICES);
    foreach (System.Type type in this.SERVICE_TYPES)
    {
      object service = container.GetService(type);
      // The cast to IComponent runs only when a service is missing, so an adapter that is not an
      // IComponent fails only then; in build mode a missing service is cached as null.
      if (service == null && !RaltaRix.Design.ComponentSite.InBuildMode((IComponent) adapter))
        throw new RaltaRix.ServiceNotAvailableException(type);
      this.mServiceFromType.Add(type, service);
    }
  }

  /// <summary>
  /// Only drops references: neither the parent nor any cached service is disposed, and the instance
  /// cannot serve calls afterwards.
  /// </summary>
  public void Dispose()
  {
    this.mAdapter = null;
    this.mContainer = null;
    this.mServiceFromType = null;
    this.mServiceInfoFromType = null;
  }

  public object GetService(System.Type serviceType)
  {
    // Callers asking for IServiceContainer get this wrapper, so their registrations go through the
    // local caches.
    if (serviceType == typeof (IServiceContainer))
      return this;
    object service = this.mServiceFromType[serviceType];
    // Unsupported types with no local instance return null at once and are never looked up in the
    // parent.
    if (service == null && this.mUnsupportedServices.Contains(serviceType))
      return null;
    if (service == null && this.mServiceInfoFromType.ContainsKey(serviceType))
    {
      AdapterServiceContainer.ServiceInfo serviceInfo = this.mServiceInfoFromType[serviceType];
      // A callback that returns null keeps its entry, so it is tried again on the next request,
      // and this lookup falls through to the parent.
      service = serviceInfo.Callback(this, serviceType);
      if (service != null)
      {
        lock (this.mSyncObject)
        {
          // Re-checked under the lock so that when two threads both run the callback, only the
          // first result is registered with the parent and cached.
          if (this.mServiceFromType[serviceType] == null)
          {
            this.mContainer.AddService(serviceType, service, serviceInfo.Promote);
            this.mServiceInfoFromType.Remove(serviceType);
            this.mServiceFromType.Add(serviceType, service);
          }
        }
      }
    }
    if (service == null)
    {
      // Whatever the parent supplies is cached with promote false, so it is stored locally and not
      // pushed back to the parent.
      service = SafeInvokeHelper.GetService(serviceType, this.mContainer);
      if (service != null)
        this.AddService(serviceType, service, false);
    }
    return service;
  }

  /// <summary>
  /// Drops the type from the pending callbacks, the instance cache and the parent together, under
  /// the lock.
  /// </summary>
  public void RemoveService(System.Type serviceType, bool promote)
  {
    if (serviceType == null)
      throw new ArgumentNullException(nameof (serviceType));
    lock (this.mSyncObject)
    {
      this.mServiceInfoFromType.Remove(serviceType);
      this.mServiceFromType.Remove(serviceType);
      this.mContainer.RemoveService(serviceType, promote);
    }
  }

  public void RemoveService(System.Type serviceType)
  {
    this.RemoveService(serviceType, false);
  }

  /// <summary>
  /// Nothing runs until GetService asks for the type, and only then is Promote passed to the
  /// parent; Dictionary.Add throws ArgumentException if a callback for the type is already pending.
  /// </summary>
  public void AddService(
    System.Type serviceType,
    ServiceCreatorCallback callback,
    bool promote)
  {
    if (serviceType == null)
      throw new ArgumentNullException(nameof (serviceType));
    if (callback == null)
      throw new ArgumentNullException(nameof (callback));
    lock (this.mSyncObject)
    {
      AdapterServiceContainer.ServiceInfo serviceInfo = new AdapterServiceContainer.ServiceInfo();
      serviceInfo.Callback = callback;
      serviceInfo.Promote = promote;
      this.mServiceInfoFromType.Add(serviceType, serviceInfo);
    }
  }

  public void AddService(System.Type serviceType, ServiceCreatorCallback callback)
  {
    if (serviceType == null)
      throw new ArgumentNullException(nameof (serviceType));
    if (callback == null)
      throw new ArgumentNullException(nameof (callback));
    lock (this.mSyncObject)
    {
      AdapterServiceContainer.ServiceInfo serviceInfo = new AdapterServiceContainer.ServiceInfo();
      serviceInfo.Callback = callback;
      serviceInfo.Promote = false;
      this.mServiceInfoFromType.Add(serviceType, serviceInfo);
    }
  }

  /// <summary>
  /// Adding the same instance again is a no-op, while a different instance for a cached type
  /// throws; the instance reaches the parent only when promote is true.
  /// </summary>
  public void AddService(System.Type serviceType, object serviceInstance, bool promote)
  {
    if (serviceType == null)
      throw new ArgumentNullException(nameof (serviceType));
    if (serviceInstance == null)
      throw new ArgumentNullException(nameof (serviceInstance));
    lock (this.mSyncObject)
    {
      if (this.mServiceFromType.Contains(serviceType))
      {
        if (this.mServiceFromType[serviceType] != serviceInstance)
          throw new ArgumentException(nameof (serviceType), string.Format("service of type {0} already exists.", serviceType.Name));
      }
      else
      {
        this.mServiceFromType.Add(serviceType, serviceInstance);
        if (promote)
          this.mContainer.AddService(serviceType, serviceInstance, promote);
      }
    }
  }

  /// <summary>
  /// Unlike the overload taking promote, this one always registers a new instance with the parent,
  /// using promote false.
  /// </summary>
  public void AddService(System.Type serviceType, object serviceInstance)
  {
    if (serviceType == null)
      throw new ArgumentNullException(nameof (serviceType));
    if (serviceInstance == null)
      throw new ArgumentNullException(nameof (serviceInstance));
    lock (this.mSyncObject)
    {
      if (this.mServiceFromType.Contains(serviceType))
      {
        if (this.mServiceFromType[serviceType] != serviceInstance)
          throw new ArgumentException(nameof (serviceType), string.Format("service of type {0} already exists.", serviceType.Name));
      }
      else
      {
        this.mServiceFromType.Add(serviceType, serviceInstance);
        this.mContainer.AddService(serviceType, serviceInstance, false);
      }
    }
  }

  /// <summary>
  /// Holds a pending creator callback and the promote flag to use when its result is published to
  /// the parent.
  /// </summary>
  private class ServiceInfo
  {
    public ServiceCreatorCallback Callback { get; set; }

    public bool Promote { get; set; }
  }
}
