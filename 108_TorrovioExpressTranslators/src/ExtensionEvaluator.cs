/*
 * Decides whether a script type is an extension for a given component. The type must first derive
 * from ExtensionBase. It is then matched either to one component through
 * ExtendComponentAttribute's id, or to a kind of component through ExtendTypeAttribute. For
 * ICustomExtensible components that type is compared by name; for all others it is resolved and
 * compared by assignability.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix;
using RaltaRix.DynamicMembers.Extensions;
using RaltaRix.ExpressTranslators;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.ExpressTranslators
{
    [Service(typeof(IExtensionEvaluator), ServiceType.Transient, SupportedContainers.All)]
    public class ExtensionEvaluator : IExtensionEvaluator
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ITypeResolutionService mTypeResolutionService;
        private readonly ILogger mLogger;

        public ExtensionEvaluator(IComponentInfoService componentInfoService, 
            ITypeResolutionService typeResolutionService, ILogger logger)
        {
            // Initialize member variables
            mComponentInfoService = componentInfoService;
            mTypeResolutionService = typeResolutionService;
            mLogger = logger;
        }

        public bool IsExtensionForComponent(Type extensionType, IComponent component)
        {
            if (extensionType is null)
                throw new ArgumentNullException(nameof(extensionType));

            if (component is null)
                throw new ArgumentNullException(nameof(component));

            // First make sure the type inherits the appropriate base class
            if (!typeof(ExtensionBase).IsAssignableFrom(extensionType)) 
            {
                return false;
            }

            // Check to see if it applies to a specific component (via ComponentId)
            ExtendComponentAttribute extendComponentAttribute = extensionType.GetCustomAttribute<ExtendComponentAttribute>();
            // ExtendComponentAttribute takes precedence. When it is present, any
            // ExtendTypeAttribute on the same type is ignored, and only a component whose unique
            // id equals the attribute's id counts.
            if (extendComponentAttribute != null)
            {
                var componentId = mComponentInfoService.GetUniqueId(component);
                return componentId.Equals(extendComponentAttribute.ComponentId);
            }

            // See if it applies to instances of a specific type
            ExtendTypeAttribute extendTypeAttribute = extensionType.GetCustomAttribute<ExtendTypeAttribute>();
            if (extendTypeAttribute is null)
            {
                // Reaching here means an ExtensionBase subclass carries neither attribute, so it
                // extends nothing; a warning is logged instead of throwing.
                mLogger.LogWarning<ExtensionEvaluator>(RuntimeLoggerConsts.EXPRESS_TRANSLATORS, $"Type '{extensionType.FullName}' is not attributed with '{nameof(ExtendComponentAttribute)}' or '{nameof(ExtendTypeAttribute)}'.");
                return false;
            }

            Type componentType = mComponentInfoService.GetComponentType(component);
            // Components implementing ICustomExtensible name the type they are extended as through
            // their ExtensibleTypeName property. The attribute's TypeExtended is compared with
            // that value instead of with the real component type.
            if (typeof(ICustomExtensible).IsAssignableFrom(componentType))
            {
                if (mComponentInfoService.TryGetPropertyValue(component, nameof(ICustomExtensible.ExtensibleTypeName), out string extensibleTypeName))
                {
                    return extendTypeAttribute.TypeExtended.Equals(extensibleTypeName);
                }

                // Failed to get the property value
                mLogger.LogError<ExtensionEvaluator>(RuntimeLoggerConsts.EXPRESS_TRANSLATORS, $"Could not get property '{nameof(ICustomExtensible.ExtensibleTypeName)}' from Type: '{componentType.FullName}'");
                return false;
            }
            else
            {
                // The name is resolved through the type resolution service. If nothing resolves
                // the answer is false; otherwise a component whose type derives from or implements
                // the resolved type also matches.
                Type type = mTypeResolutionService.GetType(extendTypeAttribute.TypeExtended);
                return type != null && type.IsAssignableFrom(componentType);
            }
        }
    }
}
