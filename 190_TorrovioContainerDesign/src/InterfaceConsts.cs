/*
 * Declares shared read-only string constants, two name suffixes and three keys, for use elsewhere
 * in the container designer.
 */
namespace Torrovio.Container.Design
{
    public static class InterfaceConsts
    {
        public static readonly string GET_SUFFIX = "_get";
        public static readonly string SET_SUFFIX = "_set";
        public static readonly string PARENT_ID = "parent_id";
        public static readonly string INPUT_TYPE = "input_type";
        public static readonly string RETURN_TYPE = "return_type";
    }
}
