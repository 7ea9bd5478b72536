/*
 * Contract for deciding whether a given extension type applies to a component.
 */
using System;
using System.ComponentModel;
using RaltaRix.DynamicMembers.Extensions;

namespace Torrovio.ExpressTranslators
{
    public interface IExtensionEvaluator
    {
        bool IsExtensionForComponent(Type extensionType, IComponent component);
    }
}
