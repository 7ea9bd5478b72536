/*
 * For both type extensions and component extensions of a component, pairs a check with a create
 * call.
 */
using System.ComponentModel;

namespace Torrovio.RaltaRix.Design;

public interface IExtensionController
{
    bool CanCreateTypeExtension(IComponent component);

    bool CanCreateComponentExtension(IComponent component);

    void CreateTypeExtension(IComponent component);

    void CreateComponentExtension(IComponent component);
}
