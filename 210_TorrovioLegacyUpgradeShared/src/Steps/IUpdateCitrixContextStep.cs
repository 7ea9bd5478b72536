using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Authoritative class for the execution of UpdateCitrixContextStep in the legacy upgrade processes ONLY.
    /// </summary>
    public interface IUpdateCitrixContextStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Adds a 'Value' attribute to the 'CitrixContext' element if it does not already exist.
        /// </summary>
        /// <param name="citrixContextNode">The 'CitrixContext' XML element to process.</param>
        void AddValueAttribute(XElement citrixContextNode);

        /// <summary>
        /// Updates the 'Value' attribute of the 'ConnectionType' element to 'SpanProperties' if it exists.
        /// </summary>
        /// <param name="citrixContextNode">The 'CitrixContext' XML element to process.</param>
        void UpdateCitrixConnectionTypeValue(XElement citrixContextNode);
    }
}
