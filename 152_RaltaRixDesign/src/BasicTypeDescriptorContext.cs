/*
 * Builds a standalone descriptor context for one named property of an object, so type editors can
 * be driven without a designer-supplied context. Service requests are forwarded to the wrapped
 * provider. The two notification methods raise the component-change service's changing and changed
 * events for that instance, so callers pair OnComponentChanging before an edit with
 * OnComponentChanged after it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Design
{
  public class BasicTypeDescriptorContext : ITypeDescriptorContext, IServiceProvider
  {
    private readonly IServiceProvider mServiceProvider;
    private readonly IComponentChangeService mComponentChangeService;

    public IContainer Container
    {
      get
      {
        if (!(this.Instance is IComponent instance))
          return null;
        return instance.Site?.Container;
      }
    }

    public object Instance { get; }

    public PropertyDescriptor PropertyDescriptor { get; }

    public BasicTypeDescriptorContext(object instance, string propertyName, IServiceProvider serviceProvider)
    {
      if (serviceProvider == null)
        throw new ArgumentNullException(nameof (serviceProvider));
      this.Instance = instance;
      this.mServiceProvider = serviceProvider;
      this.mComponentChangeService = serviceProvider.GetService<IComponentChangeService>(true);
      // The indexer yields null when the object has no property of that name, and
      // OnComponentChanging then reports a null member.
      this.PropertyDescriptor = TypeDescriptor.GetProperties(instance)[propertyName];
    }

    public object GetService(Type serviceType) => this.mServiceProvider.GetService(serviceType);

    public bool OnComponentChanging()
    {
      if (this.mComponentChangeService == null)
        return false;
      this.mComponentChangeService.OnComponentChanging(this.Instance, this.PropertyDescriptor);
      return true;
    }

    public void OnComponentChanged()
    {
      this.mComponentChangeService?.OnComponentChanged(this.Instance, null, null, null);
    }
  }
}
