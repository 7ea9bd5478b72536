/*
 * Maps a technique configuration's Name to a new identification technique built from that
 * configuration.
 */
using Torrovio.Xray.DotNet.IdentificationTechniques;

namespace Torrovio.Xray.DotNet
{
    public static class IdentificationTechniqueFactory
    {
        public static IIdentificationTechnique GetIdentificationTechnique(XrayTechniqueConfig techniqueConfig)
        {
            switch (techniqueConfig.Name)
            {
                case "Control Id":
                    return new ControlIdTechnique(techniqueConfig as ControlIdTechniqueConfig);
                case "Relative Position":
                    return new RelativePositionTechnique(techniqueConfig);
                case "Attribute Path":
                    return new AttributePathTechnique(techniqueConfig);
                case "Neighbors":
                    return new NeighborsTechnique(techniqueConfig as NeighborsTechniqueConfig);
                // Any name not listed here yields null.
                default:
                    return null;
            }
        }
    }
}
