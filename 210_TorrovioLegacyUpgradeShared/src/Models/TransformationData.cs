/*
 * Names one XSLT transformation: its embedded resource, its assembly and its version, all fixed by
 * the constructor. Transformer starts null, and XslTransformationService fills it with the
 * compiled stylesheet on first use, so reusing one instance avoids compiling again.
 */
using System.Xml.Xsl;
using Torrovio.RaltaRix.Services;
using IAssembly = Torrovio.RaltaRix.Services.IAssembly;

namespace Torrovio.LegacyUpgrade.Shared.Models
{
    public class TransformationData
    {
        public string ResourceName { get; }
        public string Name { get; }
        public Version Version { get; }
        public IAssembly TransformAssembly { get; }

        public XslCompiledTransform Transformer { get; set; }

        public TransformationData(string resourceName, string name, Version version, IAssembly transformAssembly)
        {
            ResourceName = resourceName;
            Name = name;
            TransformAssembly = transformAssembly;
            Version = version;
        }
    }
}
