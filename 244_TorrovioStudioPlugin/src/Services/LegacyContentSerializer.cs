/*
 * Turns a design component or an XmlDocument into XML text, building the document from the
 * component's designer host with the RaltaRix serializer first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;
using Serializer = RaltaRix.Serialization.Serializer;

namespace Torrovio.Studio.Plugin.Services
{
  [Service(typeof(ILegacyContentSerializer), ServiceType.Transient, SupportedContainers.Studio | SupportedContainers.Designer)]
  [ExcludeFromCodeCoverage]
  public class LegacyContentSerializer : ILegacyContentSerializer
  {
    public string Serialize(global::RaltaRix.Design.IDesignComponent designComponent)
    {
      var document = SerializeToXmlDocument(designComponent);

      using (var sw = new System.IO.StringWriter())
      {
        using (var xw = new System.Xml.XmlTextWriter(sw))
        {
          // The component overload always indents, whereas the document overload below indents
          // only when whitespace is not preserved.
          xw.Formatting = System.Xml.Formatting.Indented;
          document.WriteTo(xw);
          return sw.ToString();
        }
      }
    }

    public System.Xml.XmlDocument SerializeToXmlDocument(global::RaltaRix.Design.IDesignComponent designComponent)
    {
      if (designComponent == null)
      {
        throw new ArgumentNullException(nameof(designComponent));
      }

      // The component is treated as an IComponent so its Site can supply the designer host, which
      // the serializer reads the whole design from.
      var designerHost = ((System.ComponentModel.IComponent)designComponent).Site.GetService<System.ComponentModel.Design.IDesignerHost>(true);
      return Serializer.Serialize(designerHost, TraceCategory.STUDIO, null);
    }

    public string Serialize(System.Xml.XmlDocument document)
    {
      if (document == null)
      {
        throw new ArgumentNullException(nameof(document));
      }

      var stringBuilder = new StringBuilder();
      using (var writer = new System.IO.StringWriter(stringBuilder))
      {
        using (var xw = new ShortEndTagXmlTextWriter(writer))
        {
          // Indenting would add new whitespace to a document that keeps its own, so in that case
          // the layout is written as it stands.
          if (!document.PreserveWhitespace)
          {
            xw.Formatting = System.Xml.Formatting.Indented;
          }

          document.WriteTo(xw);
        }
      }

      // Read after both writers are disposed, so everything written has reached the builder.
      return stringBuilder.ToString();
    }
  }
}
