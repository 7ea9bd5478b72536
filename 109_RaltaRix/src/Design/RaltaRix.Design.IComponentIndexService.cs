/*
 * Indexes a host's components by ComponentIdentity and by type. Callers can add and remove
 * entries, resolve an id to its instance, name, full name or type, and list design components. The
 * two events announce removals of components and of design components.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Design;

/// <summary>
///  The component index service is a dictionary service that indexes component in
/// 	a host based on it's ID and component type.
/// </summary>
public interface IComponentIndexService
{
    /// <summary>
    /// Notifies the index that a component was removed.
    /// </summary>
    event EventHandler<ComponentIdDictionaryEventArgs> ComponentRemoved;

    /// <summary>
    ///  Notifies the index that a design component was removed.
    /// </summary>
    event EventHandler<ComponentIdDictionaryEventArgs> DesignComponentRemoved;

    /// <summary>
    ///  Adds the component to the index.
    /// </summary>
    bool Add(IComponent component);

    void Remove(IComponent component);

    void Remove(ComponentIdentity uniqueId);

    IComponent GetInstance(ComponentIdentity uniqueId);

    IComponent GetInstance(ComponentIdentity uniqueId, bool throwIfNotFound);

    /// <summary>
    /// This overload also takes a project id, scoping the identity lookup to that project.
    /// </summary>
    IComponent GetInstance(string projectId, ComponentIdentity uniqueId);

    string GetName(ComponentIdentity uniqueId);

    string GetFullName(ComponentIdentity uniqueId);

    /// <summary>
    /// Overloads rather than hides object.GetType(), because it takes a ComponentIdentity and
    /// returns the indexed component's type.
    /// </summary>
    System.Type GetType(ComponentIdentity uniqueId);

    IComponent[] GetComponentsOfType(System.Type type);

    void ForceSetId(IComponent component);

    IEnumerable<IDesignComponent> GetDesignComponents();
}
