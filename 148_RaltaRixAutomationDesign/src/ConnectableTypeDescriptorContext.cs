/*
 * Supplies an ITypeDescriptorContext for one named property so type converters and editors can
 * work on either a plain component or an IConnectableHost. The constructor decides which case
 * applies. For a plain component it takes the property descriptor from the component itself. For a
 * host it searches the properties of the hosted InstanceType and takes the container from the site
 * of the host's base instance. After construction the context is read-only: change notifications
 * do nothing and service requests go straight to the given provider.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torrovio.Exceptions;

namespace RaltaRix.Automation.Design
{
  /// <summary>
  /// Contextually descriptive TypeDescriptorContext for use at design time by
  /// 'connectable' types (TypeConverters, et al) that operate within an <see cref="IConnectableHost"/>.
  /// </summary>
  /// <seealso cref="IConnectableHost"/>
  /// <seealso cref="Connectable"/>
  public class ConnectableTypeDescriptorContext : ITypeDescriptorContext, IPropertyNameProvider
  {
    #region Fields
    string mPropertyName = string.Empty;
    IConnectableHost mConnectableHost;
    IComponent mComponent;
    PropertyDescriptor mPropertyDescriptor;
    IContainer mContainer;
    IServiceProvider mServiceProvider;
    #endregion

    #region ctor
    /// <summary>
    /// Initializes a new instance of the <see cref="ConnectableTypeDescriptorContext"/> class.
    /// </summary>
    /// <param name="component">The instance object that contains the property.</param>
    /// <param name="propertyName">The name of the property to associate with this context.</param>
    /// <param name="serviceProvider">The <see cref="IServiceProvider"/> serving the context.</param>
    public ConnectableTypeDescriptorContext(IComponent component, string propertyName, IServiceProvider serviceProvider)
    {
      // The property name is required, and a null one raises NullReferenceException rather than
      // ArgumentNullException; the component may be null, which leaves both the descriptor and the
      // container null.
      if (propertyName == null) throw new NullReferenceException("propertyName");
      if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");
      this.mComponent = component;
      this.mConnectableHost = component as IConnectableHost;
      this.mServiceProvider = serviceProvider;
      this.mPropertyName = propertyName;
      if (this.mConnectableHost == null)
      {
        if (component != null)
        {
          // For a plain component the lookup is by name in the component's descriptor collection,
          // which gives null when no property has that name; Container stays null in this branch.
          this.mPropertyDescriptor = TypeDescriptor.GetProperties(component)[propertyName];
        }      
      }
      else  // Connectable
      {
        // Hosts are described through their InstanceType, not the host object, so the property
        // must belong to the hosted type; the first exact, case-sensitive name match wins.
        foreach (PropertyDescriptor info in TypeDescriptor.GetProperties(this.mConnectableHost.InstanceType))
        {
          if (info.Name == propertyName)
          {
            this.mPropertyDescriptor = info;
            break;
          }
        }
        IComponent inst = ConnectableHost.GetBaseInstance(this.mConnectableHost, null);
        // Without a base instance or a site the constructor stops here, so Container stays null
        // while the descriptor found above is kept.
        if (inst == null || inst.Site == null) return;
        this.mContainer = inst.Site.Container;      
      }
    }
    #endregion

    #region ITypeDescriptorContext Implementation
    /// <summary>
    /// Gets the name of the property associated with this context.
    /// </summary>
    public string PropertyName
    {
      get
      {
        return this.mPropertyName;
      }
    }

    /// <summary>
    /// Noop.
    /// </summary>
    public void OnComponentChanged()
    {
    }

    /// <summary>
    /// Gets the <see cref="IContainer"/> object that contains the component.
    /// </summary>
    public IContainer Container
    {
      get
      {
        return this.mContainer;
      }
    }

    /// <summary>
    /// Returns false.
    /// </summary>
    /// <returns>false</returns>
    public bool OnComponentChanging()
    {
      // Returning false signals that the object cannot be changed through this context.
      return false;
    }

    /// <summary>
    /// Gets the <see cref="Connectable.InstanceObject"/> that is the host for
    /// the one containing the associated property.
    /// </summary>
    public object Instance
    {
      get
      {
        // When a host is present, the host itself is returned rather than its hosted instance;
        // otherwise the plain component is returned.
        return this.mConnectableHost != null ? this.mConnectableHost as object : this.mComponent as object;
      }
    }

    /// <summary>
    /// Gets the <see cref="PropertyDescriptor"/> that is associated with this context.
    /// </summary>
    public PropertyDescriptor PropertyDescriptor
    {
      get
      {
        return this.mPropertyDescriptor;
      }
    }

    /// <summary>
    /// Returns the specified service from the <see cref="IServiceProvider"/>.
    /// </summary>
    /// <param name="serviceType">A <see cref="Type"/> referencing the service to get.</param>
    public object GetService(Type serviceType)
    {
      // The constructor rejects a null provider, so this call always has a provider to delegate
      // to.
      return this.mServiceProvider.GetService(serviceType);
    }
    #endregion
  }
}
