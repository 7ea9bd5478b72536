/*
 * Defines the numeric slots used to look up recorded method data: property-change data, set-method
 * data, and the common this pointer and argument positions.
 */
namespace Torrovio.MethodDataEnums
{
    /// <summary>
    /// These mappings are taken from the BRPUT pattern matching file and relate to
    /// property paths associated with events that we will be recording.
    /// </summary>
    public enum OnPropertyChangedData
    {
        /// <summary>
        /// For complex properties the property type will not be a primitive, for this reason
        /// we must use a property name which is in the form {GUID}#Method(propertyname);
        /// The value looks like {GUID}#property(valuetype) of value. 
        /// </summary>
        PropChange_GetValueFromArgument = 100,

        /// <summary>
        /// Pointer to the DependencyProperty instance. 
        /// </summary>
        DependencyProperty = 101,

        /// <summary>
        /// Pointer to the old DependencyPropertyChangedEventArgs. 
        /// </summary>
        OldValue = 102,

        /// <summary>
        /// Pointer to the new DependencyPropertyChangedEventArgs.  
        /// </summary>
        NewValue = 103
    }

    /// <summary>
    /// Set-method data uses the same range starting at 100 as OnPropertyChangedData. The other
    /// three members follow the first in sequence.
    /// </summary>
    enum SetMethodData
    {
        Set_GetValueFromArgument = 100,

        PropertyName = 101,
        MethodDef = 102,
        AssemblyName = 103
    }

    /// <summary>
    /// Only ThisPtr has an explicit value. The members after it count up from it, so Arg0 is 1 and
    /// Arg4 is 5.
    /// </summary>
    enum Common
    {
        ThisPtr = 0,
        Arg0,
        Arg1,
        Arg2,
        Arg3,
        Arg4
    }
}
