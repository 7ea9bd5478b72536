/*
 * An attribute view whose constructor and named argument values are read by position or by name;
 * each value may be null.
 */
namespace Torrovio.Core.ReflectionOnly
{
    public interface IReflectionOnlyAttribute
    {
        string AttributeTypeName { get; }
        object? GetConstructorParamValue(int position);
        int ArgumentCount { get; }
        object? GetNamedArgumentValue(string name);
    }
}
