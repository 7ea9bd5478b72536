using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Provides access to step information for the legacy upgrade process streamlined for theme upgrades from 22.x to 23.x.
    /// </summary>
    public interface IUpdateInteractionFrameworkStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Updates the connectable block in the given component blocks array, by modifying the node 
        /// with the specified name and component ID. If the node does not exist, it creates one and 
        /// adds it to the ConnectableBlocks node. If the ConnectableBlocks node does not exist, it creates one as well. 
        /// In case of errors, it logs exceptions and specific error messages.
        /// </summary>
        /// <param name="componentBlocks">An array of XElement objects representing the component blocks in the upgraded project.</param>
        /// <param name="nodeName">The name of the node to be checked, updated, or created in the connectable block.</param>
        /// <param name="componentId">The component ID to be associated with the specified node name.</param>
        void UpdateConnectableBlock(XElement[] componentBlocks, string nodeName, string componentId);
    }
}
