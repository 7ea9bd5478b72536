/*
 * Answers questions about components: their identities, names, aliases, types, design kinds and
 * property values. It handles three kinds of component. A ComponentTypeInfo carries these values
 * directly, a TypeProxy exposes a proxied type, and any other IComponent is read through extension
 * methods, TypeDescriptor or reflection. Overloads taking a ComponentIdentity fetch the component
 * from the component dictionary and forward to the IComponent overload. ValidateComponent guards
 * most entry points: it requires a non-null component and, unless told otherwise, a Site. For
 * design-kind checks on identities not yet in the dictionary, type and assembly names are read
 * through IComponentInfoReader and resolved by the type resolution service.
 */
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
    /// <summary>
    /// Registered as a singleton. The instance holds only injected services and keeps no
    /// per-component state.
    /// </summary>
    [Service(typeof(IComponentInfoService), ServiceType.Singleton, SupportedContainers.RuntimeOrDesigNorOther)]
    public class ComponentInfoService : IComponentInfoService
    {
        private readonly ITypeInfoHelperService mTypeInfoHelper;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoReader mComponentInfoReader;
        private readonly System.ComponentModel.Design.ITypeResolutionService mTypeResolutionService;
        private readonly IProjectContentService mProjectContentService;


        public ComponentInfoService(ITypeInfoHelperService typeInfoHelper, IComponentDictionaryService componentDictionary, IComponentInfoReader componentInfoReader, System.ComponentModel.Design.ITypeResolutionService typeResolutionService, IProjectContentService projectContentService)
        {
            mTypeInfoHelper = typeInfoHelper;
            mComponentDictionary = componentDictionary;
            mComponentInfoReader = componentInfoReader;
            mTypeResolutionService = typeResolutionService;
            mProjectContentService = projectContentService;
        }

        /// <summary>
        /// Requires a sited component. A ComponentTypeInfo supplies its Id property, and any other
        /// component goes through the GetId extension. The out value is always assigned, but the
        /// method returns true only when it is neither null nor empty.
        /// </summary>
        public bool TryGetId(System.ComponentModel.IComponent comp, out ComponentIdentity id)
        {
            ValidateComponent(comp);
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                id = compInfo.Id;
            }
            else
            {
                id = comp.GetId();
            }
            return !ComponentIdentity.IsNullOrEmpty(id);
        }

        /// <summary>
        /// Skips the site check, so an unsited component can still report a unique id. A null
        /// component still throws.
        /// </summary>
        public bool TryGetUniqueId(System.ComponentModel.IComponent comp, out ComponentIdentity uniqueId)
        {
            ValidateComponent(comp, false);
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                uniqueId = compInfo.UniqueId;
            }
            else
            {
                uniqueId = comp.GetUniqueId();
            }
            return !ComponentIdentity.IsNullOrEmpty(uniqueId);
        }

        /// <summary>
        /// For an IDesignComponent the parent is the component's own unique id. Otherwise it is the
        /// unique id's ParentId, or null when there is no unique id. The return value reflects only
        /// the unique id, not the parent.
        /// </summary>
        public bool TryGetUniqueId(System.ComponentModel.IComponent comp, out ComponentIdentity parentId, out ComponentIdentity uniqueId)
        {
            ValidateComponent(comp, false);
            TryGetUniqueId(comp, out uniqueId);
            if (comp is IDesignComponent)
            {
                parentId = uniqueId;
            }
            else
            {
                parentId = uniqueId != null ? uniqueId.ParentId : null;
            }
            return !ComponentIdentity.IsNullOrEmpty(uniqueId);
        }

        /// <summary>
        /// Does not throw when no unique id exists. The result may be null or empty, so callers
        /// must check it.
        /// </summary>
        public ComponentIdentity GetUniqueId(System.ComponentModel.IComponent comp)
        {
            ComponentIdentity uniqueId;
            TryGetUniqueId(comp, out uniqueId);
            return uniqueId;
        }

        /// <summary>
        /// Only the null check applies here; the component need not be sited.
        /// </summary>
        public ConnectableScope GetScope(System.ComponentModel.IComponent comp)
        {
            ValidateComponent(comp, false);
            return comp.GetScope();
        }

        /// <summary>
        /// Returns true on every path. For components other than ComponentTypeInfo, the name is
        /// built in two steps: first the TypeDescriptor Name property, then the stored
        /// ExtendedProperty.Name value.
        /// </summary>
        public bool TryGetName(System.ComponentModel.IComponent comp, out string name)
        {
            ValidateComponent(comp);
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                name = compInfo.Name;
            }
            else
            {
                var coll = TypeDescriptor.GetProperties(comp);
                var propDesriptor = coll[ExtendedProperty.Name];
                // When the descriptor exists, its current value becomes the default handed to
                // GetValue. For example, a descriptor value "button1" is passed along with
                // ExtendedProperty.Name.
                var defaultName = propDesriptor != null ? propDesriptor.GetValue(comp).ToString() : string.Empty;
                name = (string)comp.GetValue(ExtendedProperty.Name, defaultName);
            }
            return true;
        }

        /// <summary>
        /// Uses the alias only when the component implements IComponentAlias and UseAlias is true.
        /// In that case AliasName is returned as stored, even if it is empty. Otherwise it falls
        /// back to GetName, which requires a sited component.
        /// </summary>
        public string GetAlias(System.ComponentModel.IComponent comp)
        {
            ValidateComponent(comp);
            if (comp is IComponentAlias)
            {
                var aliasComponent = (IComponentAlias)comp;
                if (aliasComponent.UseAlias)
                {
                    return aliasComponent.AliasName;
                }
            }
            return GetName(comp);
        }

        public string GetAlias(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            // Looked up with the single-argument Get, and the result goes through GetAlias' own
            // validation.
            var comp = mComponentDictionary.Get(compId);
            return GetAlias(comp);
        }

        /// <summary>
        /// TryGetName returns true on every path, so the result is whatever name it produced, which
        /// may be empty.
        /// </summary>
        public string GetName(System.ComponentModel.IComponent comp)
        {
            string name;
            if (TryGetName(comp, out name))
            {
                return name;
            }
            throw new ApplicationException("Failed to get name of component.");
        }

        public string GetName(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            return GetName(comp);
        }

        /// <summary>
        /// Design components answer with RaslName. Everything else answers with its ordinary name.
        /// </summary>
        public string GetRaslName(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            var designComp = comp as IDesignComponent;
            if (designComp != null)
            {
                return designComp.RaslName;
            }
            return GetName(comp);
        }

        /// <summary>
        /// Here only null is checked up front. A component that is not a design component still
        /// passes through TryGetName, which requires a Site, and a name that is blank or whitespace
        /// raises ApplicationException.
        /// </summary>
        public string GetRaslName(System.ComponentModel.IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }

            var designComp = comp as IDesignComponent;
            if (designComp != null)
            {
                return designComp.RaslName;
            }
            string name;
            TryGetName(comp, out name);
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ApplicationException("Failed to get name of component.");
            }
            return name;
        }

        /// <summary>
        /// Always returns true. For components other than ComponentTypeInfo, the stored
        /// ExtendedProperty.FullName value is read with an empty-string default.
        /// </summary>
        public bool TryGetFullName(System.ComponentModel.IComponent comp, out string name)
        {
            ValidateComponent(comp);
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                name = compInfo.FullName;
            }
            else
            {
                name = (string)comp.GetValue(ExtendedProperty.FullName, string.Empty);
            }
            return true;
        }

        public string GetFullName(System.ComponentModel.IComponent comp)
        {
            string name;
            if (TryGetFullName(comp, out name))
            {
                return name;
            }
            throw new ApplicationException("Failed to get full name of component.");
        }

        public string GetFullName(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            return GetFullName(comp);
        }

        public Type GetComponentType(System.ComponentModel.IComponent comp)
        {
            return GetComponentType(comp, true);
        }

        /// <summary>
        /// throwOnError only switches the site check. With false, an unsited component is accepted,
        /// but null still throws. The checks run in a fixed order: ComponentTypeInfo first, then
        /// TypeProxy's ProxiedType, and finally the runtime type.
        /// </summary>
        public Type GetComponentType(System.ComponentModel.IComponent comp, bool throwOnError)
        {
            ValidateComponent(comp, throwOnError);
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                return compInfo.Type;
            }
            if (comp is TypeProxy)
            {
                var proxyType = (TypeProxy)comp;
                return proxyType.ProxiedType;
            }
            return comp.GetType();
        }

        public Type GetComponentType(ComponentIdentity compId)
        {
            return GetComponentType(compId, true);
        }

        /// <summary>
        /// With throwIfNotFound false, an identity missing from the dictionary gives null instead
        /// of an exception. A component that is found still goes through the site-checking
        /// overload.
        /// </summary>
        public Type GetComponentType(ComponentIdentity compId, bool throwIfNotFound)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId, throwIfNotFound);
            if (comp == null && !throwIfNotFound)
            {
                return null;
            }
            return GetComponentType(comp);
        }

        /// <summary>
        /// GetComponentType here requires a sited component. When the resolved type is null, a
        /// proxy can still report the proxied type by name, and anything else gives null.
        /// </summary>
        public string GetComponentTypeName(System.ComponentModel.IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            var type = GetComponentType(component);
            if (type != null)
            {
                return type.Name;
            }
            var typeProxy = component as TypeProxy;
            if (typeProxy != null)
            {
                return typeProxy.ProxiedTypeName;
            }

            return null;
        }
        
        /// <summary>
        /// The design component is either the component itself or the IDesignComponent service
        /// obtained from the component's Site, which the preceding validation guarantees is
        /// present.
        /// </summary>
        public IDesignComponent GetDesignComponent(System.ComponentModel.IComponent comp)
        {
            ValidateComponent(comp);
            var designComp = comp as IDesignComponent;
            if (designComp != null)
            {
                return designComp;
            }
            return comp.Site.GetService<IDesignComponent>();
        }

        public IDesignComponent GetDesignComponent(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            return GetDesignComponent(comp);
        }

        /// <summary>
        /// Splits the identity and prefers its design part. When that part is empty, the internal
        /// part is returned instead.
        /// </summary>
        public ComponentIdentity GetDesignComponentId(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            ComponentIdentity designId;
            ComponentIdentity internalId;
            ComponentIdentity.SplitId(compId, out designId, out internalId);
            if (!ComponentIdentity.IsNullOrEmpty(designId))
            {
                return designId;
            }
            return internalId;
        }

        /// <summary>
        /// The component's type must carry DesignComponentInfoAttribute, or ApplicationException is
        /// raised. The component must also be sited, because the default GetComponentType overload
        /// checks the Site.
        /// </summary>
        public DesignComponentKind GetDesignComponentKind(IDesignComponent designComponent)
        {
            var type = GetComponentType(designComponent);
            var infoAttribute = type.GetCustomAttribute<DesignComponentInfoAttribute>();
            if (infoAttribute == null)
            {
                throw new ApplicationException("No DesignComponentInfoAttribute on Type: " + type.FullName);
            }
            return infoAttribute.Kind;
        }

        /// <summary>
        /// Resolves the type through the dictionary, which throws when the identity is not found,
        /// and then applies the same attribute rule.
        /// </summary>
        public DesignComponentKind GetDesignComponentKind(ComponentIdentity componentId)
        {
            var type = GetComponentType(componentId);
            var infoAttribute = type.GetCustomAttribute<DesignComponentInfoAttribute>();
            if (infoAttribute == null)
            {
                throw new ApplicationException("No DesignComponentInfoAttribute on Type: " + type.FullName);
            }
            return infoAttribute.Kind;
        }

        public bool IsTypeInfo(System.ComponentModel.IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            return comp is ComponentTypeInfo;
        }

        /// <summary>
        /// Proxies always answer false. A type that does not implement IKeyProvider also answers
        /// false. Otherwise the public UseKeys property is read, and a missing property gives
        /// default(bool), which is false.
        /// </summary>
        public bool IsUseKeys(System.ComponentModel.IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            if (comp is TypeProxy)
            {
                return false;
            }
            var type = GetComponentType(comp);
            if (!typeof(IKeyProvider).IsAssignableFrom(type))
            {
                return false;
            }
            return GetPropertyValue<bool>(comp, "UseKeys");
        }

        public bool IsUseKeys(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            return IsUseKeys(comp);
        }

        /// <summary>
        /// Uses the same proxy and IKeyProvider gate as IsUseKeys, but reads CanExecuteQuery
        /// instead.
        /// </summary>
        public bool IsUseQuery(System.ComponentModel.IComponent comp)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            if (comp is TypeProxy)
            {
                return false;
            }
            var type = GetComponentType(comp);
            if (!typeof(IKeyProvider).IsAssignableFrom(type))
            {
                return false;
            }
            return GetPropertyValue<bool>(comp, "CanExecuteQuery");
        }

        /// <summary>
        /// Answers from project content metadata rather than from the component dictionary, so no
        /// component instance is needed.
        /// </summary>
        public bool IsDesignComponent(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            return mProjectContentService.IsDesignComponent(compId.ToString(), false);
        }

        public bool IsDesignComponentKind(IDesignComponent designComponent, DesignComponentKind kind)
        {
            return IsDesignComponentKind(designComponent, kind, DesignComponentSubKind.None);
        }

        /// <summary>
        /// Passing DesignComponentSubKind.None means only the kind is compared, not the subkind.
        /// </summary>
        public bool IsDesignComponentKind(IDesignComponent designComponent, DesignComponentKind kind, DesignComponentSubKind subKind)
        {
            if (designComponent == null)
            {
                throw new ArgumentNullException("designComponent");
            }
            var type = GetComponentType((IComponent)designComponent);
            return this.TypeIsDesignComponentKind(type, kind, subKind);
        }

        public bool IsDesignComponentKind(ComponentIdentity compId, DesignComponentKind kind)
        {
            return IsDesignComponentKind(compId, kind, DesignComponentSubKind.None);
        }

        /// <summary>
        /// The checks run in a fixed order. An identity that is not a design component returns
        /// false at once. An instance already in the dictionary is asked directly. Only otherwise
        /// are the stored type and assembly names used.
        /// </summary>
        public bool IsDesignComponentKind(ComponentIdentity compId, DesignComponentKind kind, DesignComponentSubKind subKind)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            if (!IsDesignComponent(compId))
            {
                return false;
            }
            if (mComponentDictionary.Contains(compId))
            {
                var designComp = mComponentDictionary.GetDesignComponent(compId, false);
                return IsDesignComponentKind(designComp, kind, subKind);
            }
            //When checking the type of a component on design, use the metadata options in the
            //design service to retrieved the typenamem assemblyname and external status to be loaded.  
            //This is needed because the type may not have been referenced yet by the design service.
            //This way we will not cause the type to be loaded into the domain.
            var typeName = mComponentInfoReader.GetTypeName(compId);
            var assemblyName = mComponentInfoReader.GetAssemblyName(compId);
            // The assembly-qualified name is tried first. For example, type "A.B" and assembly
            // "Lib" become "A.B, Lib". If that does not resolve, the bare type name is tried, and
            // if both fail the result is false.
            var designType = mTypeResolutionService.GetType(typeName + ", " + assemblyName);
            if (designType == null)
            {
                designType = mTypeResolutionService.GetType(typeName);
            }
            return TypeIsDesignComponentKind(designType, kind, subKind);
        }

        /// <summary>
        /// Requires a sited component and a name that is not blank. A ComponentTypeInfo stores the
        /// name directly, and any other component stores it as ExtendedProperty.Name.
        /// </summary>
        public void SetName(System.ComponentModel.IComponent comp, string name)
        {
            ValidateComponent(comp);
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }
            if (comp is ComponentTypeInfo)
            {
                var compInfo = (ComponentTypeInfo)comp;
                compInfo.Name = name;
            }
            else
            {
                comp.SetValue(ExtendedProperty.Name, name);
            }
        }

        public void SetName(ComponentIdentity compId, string name)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            SetName(comp, name);
        }

        /// <summary>
        /// A ComponentTypeInfo answers from its extended metadata. Any other component is read
        /// through a public instance property of its runtime type, so a TypeProxy exposes its own
        /// properties rather than those of the proxied type. The stored value is cast to T, so a
        /// boxed int read as long raises InvalidCastException.
        /// </summary>
        public bool TryGetPropertyValue<T>(System.ComponentModel.IComponent comp, string propertyName, out T value)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (comp is ComponentTypeInfo)
            {
                var infoProvider = (ComponentTypeInfo)comp;
                if (!infoProvider.HasExtendedMetadata(propertyName))
                {
                    value = default(T);
                    return false;
                }
                value = (T)infoProvider.GetExtendedMetaData(propertyName);
                return true;
            }
            var propInfo = comp.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public);
            if (propInfo == null)
            {
                value = default(T);
                return false;
            }
            value = (T)propInfo.GetValue(comp);
            return true;
        }

        /// <summary>
        /// A missing property or metadata entry gives default(T), such as false for bool or null
        /// for reference types, rather than an exception.
        /// </summary>
        public T GetPropertyValue<T>(System.ComponentModel.IComponent comp, string propertyName)
        {
            T value;
            if (TryGetPropertyValue(comp, propertyName, out value))
            {
                return value;
            }
            return default(T);
        }

        public T GetPropertyValue<T>(ComponentIdentity compId, string propertyName) 
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException("compId");
            }
            var comp = mComponentDictionary.Get(compId);
            return GetPropertyValue<T>(comp, propertyName);
        }

        /// <summary>
        /// The Site check is on by default. Callers that work with unsited components pass false,
        /// and null is rejected either way.
        /// </summary>
        private void ValidateComponent(System.ComponentModel.IComponent comp, bool validateSite = true)
        {
            if (comp == null)
            {
                throw new ArgumentNullException("comp");
            }
            if (validateSite)
            {
                if (comp.Site == null)
                {
                    throw new ApplicationException("Component is not sited");
                }
            }
        }

        /// <summary>
        /// A null type gives false, which covers failed type resolution. A resolved type without
        /// DesignComponentInfoAttribute raises ApplicationException instead of returning false.
        /// </summary>
        private bool TypeIsDesignComponentKind(Type designComponentType, DesignComponentKind kind, DesignComponentSubKind subKind)
        {
            if (designComponentType == null)
            {
                return false;
            }
            var infoAttribute = designComponentType.GetCustomAttribute<DesignComponentInfoAttribute>();
            if (infoAttribute == null)
            {
                throw new ApplicationException("No DesignComponentInfoAttribute on Type: " + designComponentType.FullName);
            }
            if (subKind == DesignComponentSubKind.None)
            {
                return kind == infoAttribute.Kind;
            }
            return kind == infoAttribute.Kind && subKind == infoAttribute.SubKind;
        }
    }
}
