/*
 * Turns a design component's XML text back into a live component. The first Deserialize builds a
 * fresh DesignComponentContainer and picks TypeInfoCreator or ComponentCreator according to
 * createTypeInfo. The second Deserialize encodes the XML as UTF-8 and passes an XPathDocument,
 * together with a new error list, to Serializer.Deserialize.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Text;
using System.Xml.XPath;

namespace RaltaRix.Serialization.Wrappers
{
   [ServiceAttribute(typeof(IDesignComponentDeserializer), ServiceType.Instance, SupportedContainers.ALL)]
   public class DesignComponentDeserializer : IDesignComponentDeserializer
   {
      private readonly IServiceProvider mServiceProvider;

      public DesignComponentDeserializer(IServiceProvider serviceProvider)
      {
         mServiceProvider = serviceProvider;
      }

      public RaltaRix.Design.IDesignComponent Deserialize(IServiceProvider serviceProvider, string designCompXml,
         string id, bool createTypeInfo)
      {
  
         var container = new DesignComponentContainer(serviceProvider);
         // Type resolution comes from the provider given at construction, while the container and
         // the creator use the provider passed to this call.
         var typeResolutionService = this.mServiceProvider.GetService<ITypeResolutionService>(true);

         IComponentCreator compCreator;
         if (createTypeInfo) {
            compCreator = new TypeInfoCreator(typeResolutionService, container, serviceProvider);
         }
         else {
            compCreator = new ComponentCreator(typeResolutionService, container, serviceProvider);
         }
         return this.Deserialize(compCreator, serviceProvider, designCompXml, id, createTypeInfo);
      }

      public RaltaRix.Design.IDesignComponent Deserialize(IComponentCreator compCreator, IServiceProvider serviceProvider, string designCompXml, string id, bool createTypeInfo)
      {
         // Encoding.GetBytes throws ArgumentNullException for a null string. XPathDocument reads
         // the whole stream in its constructor, so the stream can be disposed once that returns.
         MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(designCompXml));
         using (memoryStream)
         {
            XPathDocument document = new XPathDocument(memoryStream);
            return Serializer.Deserialize(document, compCreator, serviceProvider, "", new System.Collections.ArrayList(), "", "");
         }
      }
   }
}
