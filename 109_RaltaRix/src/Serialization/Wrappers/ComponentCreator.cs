/*
 * Default creator: it builds plain objects through Activator or, when constructor arguments are
 * given, through TypeHelper, and it leaves component and instance-descriptor creation to
 * TypeHelper.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Utils;
using System;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Xml.XPath;

namespace RaltaRix.Serialization.Wrappers
{
   public class ComponentCreator : BaseComponentCreator
   {
      public ComponentCreator(ITypeResolutionService typeResolutionService, RaltaRix.Design.IDesignComponentContainer container, 
         IServiceProvider serviceProvider) : base(typeResolutionService, container, serviceProvider)
      {
      }

      public override object CreateObject(Type objectClass)
      {
         if(objectClass == null) {
            throw new ArgumentNullException(nameof(objectClass));
         }
         // special case
         if(objectClass == typeof(string)) {
            // string has no parameterless constructor, so Activator would throw here; an empty
            // string is returned instead.
            return string.Empty;
         }
         return Activator.CreateInstance(objectClass);
      }

      public override object CreateObject(Type objectClass, object[] args)
      {
         if(objectClass == null) {
            throw new ArgumentNullException(nameof(objectClass));
         }
         // A null or empty args array falls back to the parameterless path, including the string
         // case.
         if(args == null || args.Length == 0) {
            return this.CreateObject(objectClass);
         }

         return RaltaRix.Utils.TypeHelper.CreateObject(objectClass, args);
      }

      public override object CreateInstanceDescriptor(Type objectClass, System.Reflection.MemberInfo member, object[] args, bool isComplete)
      {
         // objectClass is not passed on; the descriptor is built from member, args and isComplete.
         return TypeHelper.CreateInstanceDescriptor(member, args, isComplete);
      }

      protected override System.ComponentModel.IComponent InternalCreateComponent(Type componentClass, string name)
      {
         System.ComponentModel.IComponent result = TypeHelper.CreateComponent(componentClass, name);
         return result;
      }
   }
}
