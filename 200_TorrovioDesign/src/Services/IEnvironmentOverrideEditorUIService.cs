/*
 * Declares showing an override editor for one property of a component, with a check on whether a
 * property descriptor can be overridden.
 */
using System.ComponentModel;

namespace Torrovio.Design.Services;

public interface IEnvironmentOverrideEditorUIService
{
    void ShowOverrideEditor(IComponent component, PropertyDescriptor propertyDescriptor);
    bool CanOverride(PropertyDescriptor descriptor);
}
