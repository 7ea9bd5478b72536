/*
 * A minimal component container for deserializing outside a designer host. It sites each added
 * component with a ComponentSite that shares a single service container. It also remembers the
 * first IDesignComponent added and disposes every component it holds when it is disposed.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Linq;
using System.Xml.XPath;

namespace RaltaRix.Serialization.Wrappers
{
   public class DesignComponentContainer : RaltaRix.Design.IDesignComponentContainer
   {
      private readonly IServiceProvider mServiceProvider;
      private readonly List<System.ComponentModel.IComponent> mComponents = new List<System.ComponentModel.IComponent>();

      public DesignComponentContainer(IServiceProvider serviceProvider)
      {
         if (serviceProvider == null) {
            throw new ArgumentNullException(nameof(serviceProvider));
         }
         ServiceContainer serviceContainer = new ServiceContainer(serviceProvider);
         // Registering the container as its own IServiceContainer lets sited components add
         // services that other components here can then resolve, with lookups falling back to
         // serviceProvider.
         serviceContainer.AddService(typeof(IServiceContainer), serviceContainer);

         this.mServiceProvider = serviceContainer;
      }

      public void Dispose()
      {
         foreach (System.ComponentModel.IComponent comp in mComponents)
         {
            comp.Dispose();
         }
         this.mComponents.Clear();
      }

      public RaltaRix.Design.IDesignComponent DesignComponent { get; private set; }

      /// <summary>
      /// Builds a new collection from a copy on every access, so later Add or Remove calls do not
      /// change a collection already handed out.
      /// </summary>
      public System.ComponentModel.ComponentCollection Components => new System.ComponentModel.ComponentCollection(this.mComponents.ToArray());

      public void Add(System.ComponentModel.IComponent component)
      {
         this.Add(component, string.Empty);
      }

      public void Add(System.ComponentModel.IComponent component, string name)
      {
         component.Site = new RaltaRix.Design.ComponentSite(component, name, this.mServiceProvider, this);
         this.mComponents.Add(component);
         // Only the first IDesignComponent is kept; later ones, and Remove, leave DesignComponent
         // unchanged.
         if (DesignComponent == null)
         {
            var c = component as RaltaRix.Design.IDesignComponent;
            if (c != null)
            {
               DesignComponent = c;
            }
         }
      }

      /// <summary>
      /// Only drops the component from the list; it is not disposed and keeps its site.
      /// </summary>
      public void Remove(System.ComponentModel.IComponent component)
      {
         this.mComponents.Remove(component);
      }
   }
}
