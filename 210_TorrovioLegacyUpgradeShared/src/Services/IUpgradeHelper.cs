/*
 * Contract for adding an assembly reference to project XML and for listing the accepted assembly
 * names from installed, public and common GAC sources.
 */
using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpgradeHelper
    {
        bool AddAssemblyReference(ref XElement rootNode, string assemblyName);
        IEnumerable<string> GetValidRaltaRixTorrovioAssemblies();
        IEnumerable<string> GetAllValidAssemblies();
        IEnumerable<string> GetPublicAssemblies();
        Dictionary<string, string> GetCommonGacAssemblies();
    }
}
