/*
 * Upgrade step contract for assembly reference nodes in project XML: processing existing assembly
 * nodes, supplying the defaults for a type, building and adding nodes from values, and finding the
 * assemblies that element nodes need but the assembly list lacks.
 */
namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    using System.Collections.Generic;
    using System.Xml.Linq;

    using Torrovio.Tools.Services;

    public interface IAssemblyReferenceStep : ILegacyUpgradeStep
    {
         IEnumerable<XElement> ProcessAssemblyNodes(IList<XElement> assemblyNodes, string typeNodeValue);

         IEnumerable<XElement> GetDefaultAssemblies(string typeValue);

         XElement CreateAssemblyNode(string assemblyValue);

         string GetAssemblyNodeValue(string typeValue);

         IEnumerable<XElement> GetMissingAssemblies(IList<XElement> assemblyNodes, IList<XElement> elementNodes);

         void AddAssemblyNode(IList<XElement> assemblyNodes, string processedAssemblyNodeValue);

         string GetAssemblyValue(string nodeValue);
    }
}
