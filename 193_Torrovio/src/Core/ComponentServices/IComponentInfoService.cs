using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{
    public interface IComponentInfoService
    {
        bool TryGetId(System.ComponentModel.IComponent comp, out ComponentIdentity id);
        bool TryGetUniqueId(System.ComponentModel.IComponent comp, out ComponentIdentity uniqueId);
        bool TryGetUniqueId(System.ComponentModel.IComponent comp, out ComponentIdentity parentId, out ComponentIdentity uniqueId);
        ComponentIdentity GetUniqueId(System.ComponentModel.IComponent comp);
        ConnectableScope GetScope(System.ComponentModel.IComponent comp);
        bool TryGetName(System.ComponentModel.IComponent comp, out string name);
        string GetAlias(System.ComponentModel.IComponent comp);
        string GetAlias(ComponentIdentity compId);
        string GetName(System.ComponentModel.IComponent comp);
        string GetName(ComponentIdentity compId);
        string GetRaslName(ComponentIdentity compId);
        string GetRaslName(System.ComponentModel.IComponent comp);
        bool TryGetFullName(System.ComponentModel.IComponent comp, out string name);
        string GetFullName(System.ComponentModel.IComponent comp);
        string GetFullName(ComponentIdentity compId);
        Type GetComponentType(System.ComponentModel.IComponent comp);
        Type GetComponentType(System.ComponentModel.IComponent comp, bool throwOnError);
        Type GetComponentType(ComponentIdentity compId);
        Type GetComponentType(ComponentIdentity compId, bool throwIfNotFound);
        string GetComponentTypeName(System.ComponentModel.IComponent component);
        IDesignComponent GetDesignComponent(System.ComponentModel.IComponent comp);
        IDesignComponent GetDesignComponent(ComponentIdentity compId);
        ComponentIdentity GetDesignComponentId(ComponentIdentity compId);
        DesignComponentKind GetDesignComponentKind(IDesignComponent designComponent);
        DesignComponentKind GetDesignComponentKind(ComponentIdentity componentId);
        bool IsTypeInfo(System.ComponentModel.IComponent comp);
        bool IsUseKeys(System.ComponentModel.IComponent comp);
        bool IsUseKeys(ComponentIdentity compId);
        bool IsUseQuery(System.ComponentModel.IComponent comp);
        bool IsDesignComponent(ComponentIdentity compId);
        bool IsDesignComponentKind(IDesignComponent designComponent, DesignComponentKind kind);
        bool IsDesignComponentKind(IDesignComponent designComponent, DesignComponentKind kind, DesignComponentSubKind subKind);
        bool IsDesignComponentKind(ComponentIdentity compId, DesignComponentKind kind);
        bool IsDesignComponentKind(ComponentIdentity compId, DesignComponentKind kind, DesignComponentSubKind subKind);
        void SetName(System.ComponentModel.IComponent comp, string name);
        void SetName(ComponentIdentity compId, string name);
        bool TryGetPropertyValue<T>(System.ComponentModel.IComponent comp, string propertyName, out T value);
        T GetPropertyValue<T>(System.ComponentModel.IComponent comp, string propertyName);
        T GetPropertyValue<T>(ComponentIdentity compId, string propertyName);
    }
}
