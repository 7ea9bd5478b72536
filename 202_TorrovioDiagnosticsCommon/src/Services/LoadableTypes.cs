using System.Reflection;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The types of an assembly that load. The one library also holds WPF types, which a runtime without WPF (Mono)
/// cannot load: these are left out, as is WPF's window type there.
/// </summary>
internal static class LoadableTypes
{
    /// <summary>
    /// WPF's Window, named by its assembly: null where WPF is missing.
    /// </summary>
    internal static readonly Type WindowType = Type.GetType("System.Windows.Window, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35", false);

    /// <summary>
    /// The (exported) types of the assembly that load.
    /// </summary>
    internal static IEnumerable<Type> Get(Assembly assembly, bool exportedOnly)
    {
        try
        {
            return exportedOnly ? assembly.GetExportedTypes() : assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null && (!exportedOnly || t.IsVisible) && IsLoadable(t));
        }
    }

    private static bool IsLoadable(Type type)
    {
        try
        {
            return typeof(object).IsAssignableFrom(type);
        }
        catch (TypeLoadException)
        {
            return false;
        }
    }
}
