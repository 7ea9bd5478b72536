/*
 * Contract through which an Xray tab gets its default technique and attribute-path support, and
 * builds popup entries for a Ghost, with an option to force the attribute path.
 */
using System.Collections.Generic;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Design.Xray
{
    public interface IXrayTabInfoProvider
    {
        XrayTechniqueEnum DefaultTechnique { get; }
        bool SupportsXrayAttributePath { get; }
        void RefreshFrameworkPropertyNames(List<XrayFramework> frameworks);
        List<XrayTechniquePopupTextEntry> GetPopupText(Ghost ghost, bool forceAttributePath);
    }
}
