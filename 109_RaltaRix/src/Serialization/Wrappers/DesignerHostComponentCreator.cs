/*
 * A creator that routes component creation through an IDesignerHost, which also acts as the
 * service provider passed to the base.
 */
using RaltaRix.Utils;
using System;
using System.ComponentModel.Design;
using System.IO.Compression;
using System.Xml.XPath;

namespace RaltaRix.Serialization.Wrappers
{
   public class DesignerHostComponentCreator : ComponentCreator
   {
      protected System.ComponentModel.Design.IDesignerHost mDesignerHost;

      /// <summary>
      /// The base receives a null container, so this class overrides CreateComponent and never
      /// calls Container.Add.
      /// </summary>
      public DesignerHostComponentCreator(ITypeResolutionService typeResolutionService, IDesignerHost designerHost) :
         base(typeResolutionService, null, designerHost)
      {
         this.mDesignerHost = designerHost ?? throw new ArgumentNullException(nameof(designerHost)); ;
      }

      public override System.ComponentModel.IComponent CreateComponent(Type componentClass, string name)
      {
         if(componentClass == null) {
            throw new ArgumentNullException(nameof(componentClass));
         }

         System.ComponentModel.IComponent result;
         if(this.mDesignerHost != null)
         {
            // A null, empty or whitespace-only name lets the host choose the name itself.
            if(!string.IsNullOrWhiteSpace(name))
                result = this.mDesignerHost.CreateComponent(componentClass, name);
            else
              result = this.mDesignerHost.CreateComponent(componentClass);
         }
         else {
            result = TypeHelper.CreateComponent(componentClass, name);
         }

         // As in the base CreateComponent, Initialize runs only after the component has been
         // created.
         if(result is RaltaRix.Design.IDesignComponent){
            ((RaltaRix.Design.IDesignComponent)result).Initialize();
         }
         return result;
      }
   }
}
