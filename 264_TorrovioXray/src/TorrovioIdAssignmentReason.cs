/*
 * Text labels for how a TorrovioId was given to a ghost. Control Id, Neighbors, Relative Position
 * and Attribute Path are the same strings used to look up technique configs.
 */
namespace Torrovio.Xray
{
    public class TorrovioIdAssignmentReason
    {   
        public const string Create = "Create";
        public const string ControlId = "Control Id";
        public const string ControlIdClone = "Control Id Clone";
        public const string RelativePosition = "Relative Position";
        public const string AttributePath = "Attribute Path";
        public const string AttributePathCreate = "Attribute Path Create";
        public const string AttributePathClone = "Attribute Path Clone";
        public const string Neighbors = "Neighbors";
        public const string NeighborsClone = "Neighbors Clone";
        public const string UnidentifiedCreate = "Unidentified Create";
    }
}
