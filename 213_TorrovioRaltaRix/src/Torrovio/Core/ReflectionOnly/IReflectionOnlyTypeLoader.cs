/*
 * Loads one type view, given an assembly path and a type name.
 */
namespace Torrovio.Core.ReflectionOnly
{
    public interface IReflectionOnlyTypeLoader
    {
        IReflectionOnlyType LoadTypeByName(string assemblyPath, string typeName);
    }
}
