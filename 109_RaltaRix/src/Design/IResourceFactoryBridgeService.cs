/*
 * Single lookup that returns the resources of a design component by name.
 */
using VeracodeAttributes;

namespace RaltaRix.Design
{
    #region IResourceFactoryBridgeService interface

    /// <summary>
    /// Applies to DesignComponents (including their subordinate builder which assign a
    /// primary component resource) to provide localization across CLRs
    /// </summary>
    public interface IResourceFactoryBridgeService
    {
        /// <summary>
        /// createIfMissing lets a caller ask for a missing resource set to be created rather than
        /// only looked up.
        /// </summary>
        IDesignComponentResources GetResources( IDesignComponent designComponent, string name, bool createIfMissing );
    }

    #endregion
}
