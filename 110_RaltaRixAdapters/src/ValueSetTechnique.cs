/*
 * How a value is written back: through a method, a property, or separate methods for true and
 * false.
 */
namespace RaltaRix.Adapters
{
    public enum ValueSetTechnique
    {
        None=0,
        Method,
        Property,
        MethodsForTrueFalse,
        // Names other parts use for None: the property is not set back.
        Default = None,
        NONE = None
    }
}
