using System.Collections.Generic;

namespace Torrovio.Xray
{
    /// <summary>
    /// String keys and display names for the techniques used to identify a control.
    /// </summary>
    public static class IdentificationTechniqueConstants
    {
        public const string ControlIdTechnique = "Control Id";
        public const string ControlIdPropertyName = "IdentifierPropertyName";      
        public const string NeighborsTechnique = "Neighbors";
        public const string NeighborsXTolerance = "X_Tolerance";
        public const string NeightborsYTolerance = "Y_Tolerance";
        public const string AttributePathTechnique = "Attribute Path";
        public const string RelativePositionTechnique = "Relative Position";
        public const string AttributeSimilarityTechnique = "Attribute Similarity";

        /// <summary>
        /// Default technique list, in this order. AttributeSimilarityTechnique is defined but not
        /// included. The reference is fixed, but any caller can change the contents.
        /// </summary>
        public static readonly List<string> Techniques = new List<string>()
        {
            ControlIdTechnique,
            NeighborsTechnique,
            AttributePathTechnique,
            RelativePositionTechnique
        };
    }
}
