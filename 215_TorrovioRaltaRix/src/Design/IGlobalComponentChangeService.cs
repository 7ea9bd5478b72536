/*
 * Exposes the standard add, remove, change and rename component events, together with a method
 * that announces a change.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Torrovio.RaltaRix.Design;

public interface IGlobalComponentChangeService
{
    event ComponentEventHandler ComponentAdded;

    event ComponentEventHandler ComponentAdding;

    event ComponentChangedEventHandler ComponentChanged;

    event ComponentChangingEventHandler ComponentChanging;

    event ComponentEventHandler ComponentRemoved;

    event ComponentEventHandler ComponentRemoving;

    event ComponentRenameEventHandler ComponentRename;

    /// <summary>
    /// Takes the same arguments as IComponentChangeService.OnComponentChanged: the component, the
    /// changed member, and its old and new values.
    /// </summary>
    void OnComponentChanged(object component,
                            MemberDescriptor member,
                            object oldValue,
                            object newValue);
}
