/*
 * Named indices into a MethodData array. The Common members cover slots 0–5 for the this pointer
 * and the first five arguments. The setter and OnChanged members start at 100, which keeps them
 * apart from the argument slots.
 */
namespace Torrovio.MethodDataEnums
{
    /// <summary>
    /// Enums defining the indices of MethodData array for setter functions.
    /// </summary>
    internal enum SetMethodData
    {
        /// <summary>
        /// Giving this first member 100 makes each following member one higher through implicit
        /// numbering, so inserting a member shifts all the indices after it.
        /// </summary>
        Set_GetValueFromArgument = 100,
        PropertyName,            //index 101
        MethodDef,               //index 102
        AssemblyName,            //index 103
    };
    
    /// <summary>
    /// Enums defining the indices of MethodData array for OnChanged events.
    /// </summary>
    public enum OnPropertyChangedData
    {
        /// <summary>
        /// This uses the same numbering as SetMethodData, so both enums share the values 100–103
        /// and are told apart only by which kind of method the data belongs to.
        /// </summary>
        PropChange_GetValueFromArgument = 100,
        DependencyProperty,		//index 101
        OldValue,				//index 102
        NewValue				//index 103
    };

    /// <summary>
    /// Enums defining the indices of MethodData array common for all methods.
    /// </summary>
    internal enum Common
    {
        /// <summary>
        /// ThisPtr takes slot 0, so argument n sits at index n + 1.
        /// </summary>
        ThisPtr, //index 0
        Arg0,    //index 1
        Arg1,    //index 2
        Arg2,    //index 3
        Arg3,    //index 4
        Arg4,    //index 5
    };
}
