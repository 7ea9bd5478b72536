/*
 * Maps a context-action capability name to a WPF ContentControl type and asks the control service
 * to build it with the given constructor arguments. The map is built once, on first use, by
 * scanning the executing assembly for concrete ContentControl classes carrying
 * ContextActionControlAttribute, and it is reused afterward. Blank or unknown names return null
 * rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Torrovio.Autopilot.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using System.Windows.Controls;


namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Resolves a <see cref="ContentControl"/> instance that corresponds to a
/// <see cref="ContextActionCapabilityModel"/>.
/// </summary>
[Service(typeof(IContextActionCapabilityControlProvider), ServiceType = ServiceType.Singleton, Containers = SupportedContainers.DOT_NET)]
public class ContextActionCapabilityControlProvider : IContextActionCapabilityControlProvider
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContextActionCapabilityControlProvider"/> class.
    /// </summary>
    /// <param name="controlService">The Studio control service used to resolve controls.</param>
    public ContextActionCapabilityControlProvider(IControlService controlService)
    {
        mControlService = controlService;
    }

    /// <summary>
    /// Gets the content control for the specified capability model.
    /// </summary>
    /// <param name="capability">The capability whose content control should be returned.</param>
    /// <param name="arguments">Arguments passed to the control constructor.</param>
    /// <returns>The resolved content control instance or null when no match is found.</returns>
    public ContentControl GetContentControl(ContextActionCapabilityModel capability, object arguments = null)
    {
        // Only a null model throws; a model without a capability name simply has no control.
        if (capability == null)
        {
            throw new ArgumentNullException(nameof(capability));
        }

        if (string.IsNullOrWhiteSpace(capability.CapabilityName))
        {
            return null;
        }

        IReadOnlyDictionary<string, Type> capabilityControlTypes = GetCapabilityControlTypes();
        // Name lookup is ordinal, so the model's name must match the attribute's name exactly,
        // including case.
        if (!capabilityControlTypes.TryGetValue(capability.CapabilityName, out Type controlType))
        {
            return null;
        }

        // Ensures the type handed to the control service is always a ContentControl.
        if (!typeof(ContentControl).IsAssignableFrom(controlType))
        {
            return null;
        }

        // Pass through constructor arguments using the control service
        return mControlService.GetControl(controlType, arguments);
    }

    #region Private Members

    /// <summary>
    /// Gets the cached lookup of capability names to content control types.
    /// </summary>
    /// <returns>Read-only lookup dictionary.</returns>
    private IReadOnlyDictionary<string, Type> GetCapabilityControlTypes()
    {
        // Built on the first call and never refreshed, so controls added to the assembly later are
        // not picked up.
        if (mCapabilityControlTypes == null)
        {
            mCapabilityControlTypes = BuildCapabilityControlTypes();
        }

        return mCapabilityControlTypes;
    }

    /// <summary>
    /// Scans this assembly for <see cref="ContextActionControlAttribute"/> annotations.
    /// </summary>
    /// <returns>Read-only lookup dictionary.</returns>
    private static IReadOnlyDictionary<string, Type> BuildCapabilityControlTypes()
    {
        Dictionary<string, Type> lookup = new(StringComparer.Ordinal);
        // Only concrete classes deriving from ContentControl are candidates, so an attribute on
        // any other type is ignored.
        IEnumerable<Type> candidateTypes = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsClass && !t.IsAbstract && typeof(ContentControl).IsAssignableFrom(t));

        foreach (Type type in candidateTypes)
        {
            // Inherited attributes are ignored, so each control class must declare its own, and
            // one class may declare several to serve multiple names.
            IEnumerable<ContextActionControlAttribute> attributes = type.GetCustomAttributes<ContextActionControlAttribute>(inherit: false);
            foreach (ContextActionControlAttribute attribute in attributes)
            {
                if (!string.IsNullOrWhiteSpace(attribute.CapabilityName))
                {
                    // When two classes claim the same name, the one enumerated last overwrites the
                    // earlier entry.
                    lookup[attribute.CapabilityName] = type;
                }
            }
        }

        return lookup;
    }

    /// <summary>
    /// Capability name to content control type lookup.
    /// </summary>
    private IReadOnlyDictionary<string, Type> mCapabilityControlTypes;

    /// <summary>
    /// Studio service for control resolution.
    /// </summary>
    private readonly IControlService mControlService;

    #endregion
}
