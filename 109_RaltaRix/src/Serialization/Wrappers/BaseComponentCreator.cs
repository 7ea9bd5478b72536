/*
 * Shared base for the creators the serializer uses to resolve types and to build objects and
 * components. Type lookups go through the ITypeResolutionService supplied at construction.
 * Subclasses supply object creation, instance-descriptor creation and raw component construction.
 * CreateComponent wraps the subclass's InternalCreateComponent: it creates the component, adds it
 * to Container under the given name, and only then initializes design components.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using System;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Xml.XPath;

namespace RaltaRix.Serialization.Wrappers
{
   public abstract class BaseComponentCreator : IComponentCreator
   {
      /// <summary>
      /// Container is not null-checked, and CreateComponent dereferences it, so a creator built
      /// with a null container has to override CreateComponent.
      /// </summary>
      protected RaltaRix.Design.IDesignComponentContainer Container { get; }
      protected IServiceProvider ServiceProvider { get; }

      private readonly ITypeResolutionService mTypeResolutionService; 

      protected BaseComponentCreator(ITypeResolutionService typeResolutionService, RaltaRix.Design.IDesignComponentContainer container, IServiceProvider serviceProvider)
      { 
         this.mTypeResolutionService = typeResolutionService ?? throw new ArgumentNullException(nameof(typeResolutionService));
         this.Container = container; 
         this.ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
      }

	   public RaltaRix.TypeManagement.AssemblyReferenceCollection AssemblyReferences { 
         get { return null; } 
      }

      public virtual Type GetType(string type) 
      {
         return this.mTypeResolutionService.GetType(type); 
      }

      /// <summary>
      /// assembly is parsed as an assembly display name. When it cannot be resolved, a trace error
      /// is written and null is returned; Assembly.GetType also returns null for a missing type
      /// name.
      /// </summary>
      public virtual Type GetType(string assembly, string typeName)
      { 
         System.Reflection.AssemblyName assmName = new System.Reflection.AssemblyName(assembly);
         System.Reflection.Assembly resolvedAssembly = this.mTypeResolutionService.GetAssembly(assmName);
         if (resolvedAssembly == null)
         {
            Diagnostic.TraceError(TraceCategory.SERIALIZATION, "BaseComponentCreator - Unable to resolve assembly: " + assembly);
            return null;
         }
         return resolvedAssembly.GetType(typeName);
      }

      public virtual System.ComponentModel.IComponent CreateComponent(Type componentClass)
      { 
         return CreateComponent(componentClass, string.Empty); 
      }

      public virtual System.ComponentModel.IComponent CreateComponent(Type componentClass, string name)
      {
         if(componentClass == null) {
            throw new ArgumentNullException(nameof(componentClass));
         }

         System.ComponentModel.IComponent comp = this.InternalCreateComponent(componentClass, name);
         // Adding before Initialize means that a container which sites its components, as
         // DesignComponentContainer does, has already done so when Initialize runs.
         this.Container.Add(comp, name);

         // init all DesignComponents
         if(comp is RaltaRix.Design.IDesignComponent)
         {
            ((RaltaRix.Design.IDesignComponent)comp).Initialize();
         }
         return comp;
      }

      public virtual System.ComponentModel.IComponent CreateDesignComponent(Type type, string name)
      {
         throw new NotImplementedException();
      }

      public abstract object CreateObject(Type objectClass);
      public abstract object CreateObject(Type objectClass, object[] args);
      public abstract object CreateInstanceDescriptor(Type objectClass, System.Reflection.MemberInfo member, object[] args, bool isComplete);
      protected abstract System.ComponentModel.IComponent InternalCreateComponent(Type componentClass, string name);
   }
}
