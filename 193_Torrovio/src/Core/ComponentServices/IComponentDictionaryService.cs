/*
 * Contract for a store of components keyed by ComponentIdentity, holding plain and design
 * components side by side. Events are raised when components are added, removed or replaced.
 * Lookups come in try, get and typed generic forms, and the get forms take a throwIfNotFound flag
 * instead of always throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Handler signature that takes DesignComponentModifiedEventArgs in the usual sender and
    /// arguments pattern.
    /// </summary>
    public delegate void DesignComponentModifiedEventHandler(object sender, DesignComponentModifiedEventArgs e);

    public interface IComponentDictionaryService
    {
        #region Events
        event EventHandler<DesignComponentEventArgs> DesignComponentAdded;
        event EventHandler<ComponentDictionaryEventArgs> ComponentAdded;
        /// <summary>
        /// ComponentRemoving uses ComponentDictionaryEventArgs while ComponentRemoved uses
        /// ComponentIdDictionaryEventArgs, so one handler cannot serve both events.
        /// </summary>
        event EventHandler<ComponentDictionaryEventArgs> ComponentRemoving;
        event EventHandler<ComponentIdDictionaryEventArgs> ComponentRemoved;
        event EventHandler<ComponentIdDictionaryEventArgs> DesignComponentRemoved;
        event EventHandler<DesignComponentEventArgs> DesignComponentReplaced;
        #endregion

        #region Implementation

        bool Add(IComponent comp);
        bool AddDesignComponent(IDesignComponent designComp, bool replaceIfExists);
        bool Remove(IComponent comp);
        bool Remove(ComponentIdentity uniqueId);
        bool RemoveDesignComponent(IDesignComponent designComponent);
        bool RemoveDesignComponent(ComponentIdentity designCompId);
        bool TryGet(ComponentIdentity uniqueId, out IComponent comp);
        bool TryGet<T>(ComponentIdentity uniqueId, out T comp) where T : IComponent;
        bool Contains(ComponentIdentity uniqueId);
        /// <summary>
        /// The defaults differ: lookups by id throw when nothing is found unless told otherwise,
        /// while GetDesignComponent by name and GetDesignComponentByRaslName default to not
        /// throwing.
        /// </summary>
        IComponent Get(ComponentIdentity uniqueId, bool throwIfNotFound = true);
        T Get<T>(ComponentIdentity uniqueId, bool throwIfNotFound = true) where T : IComponent;
        IComponent GetNoAlternative(ComponentIdentity uniqueId, bool throwIfNotFound = true);
        IComponent Get(string projectId, ComponentIdentity uniqueId, bool throwIfNotFound = true);
        bool Replace(IComponent comp);
        IEnumerable<IDesignComponent> GetDesignComponents();
        IDesignComponent GetDesignComponent(ComponentIdentity designCompId, bool throwIfNotFound = true);
        IDesignComponent GetDesignComponent(string designCompName, bool throwIfNotFound = false);
        T GetDesignComponent<T>(ComponentIdentity designCompId, bool throwIfNotFound = true) where T : IDesignComponent;
        IDesignComponent GetDesignComponentByRaslName(string raslName, bool throwIfNotFound = false);
        IDesignComponent GetDesignComponentNoStart(ComponentIdentity designCompId, bool throwIfNotFound = true);
        T GetDesignComponentNoStart<T>(ComponentIdentity designCompId, bool throwIfNotFound = true) where T : IDesignComponent;
        void Clear();
        IComponent[] GetComponentsOfType(Type type);
        void ForceSetId(IComponent comp);
        #endregion
    }
}
