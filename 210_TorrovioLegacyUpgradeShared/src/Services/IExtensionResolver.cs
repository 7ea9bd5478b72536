/*
 * Try-pattern lookup that gives a type name's file extension and tells whether the item counts as
 * a folder.
 */
namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IExtensionResolver
    {
        bool TryGetExtension(string typeName, out string extension, out bool treatAsFolder);
    }
}
