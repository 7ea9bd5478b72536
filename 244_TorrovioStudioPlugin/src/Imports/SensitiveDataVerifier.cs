/*
 * Decides whether components and properties count as sensitive data, mostly by handing the
 * question to the framework's ISensitiveDataService. A DynamicItemObject is unwrapped to its inner
 * component before that check. Two checks never use the service: inherent sensitivity comes from
 * the component's own ISensitiveControl flag, and extended sensitivity is decided by the member
 * name. Every method throws on null input instead of returning false.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.Design.DynamicItems;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using System;
using System.ComponentModel;

using OsFrameworkServices = RaltaRix.Services;

using OsDesign = RaltaRix.Design;

namespace Torrovio.Studio.Plugin.Imports;

/// <summary>
/// Implementation of ISensitiveDataVerifier for Studio.
/// </summary>
[Service(typeof(ISensitiveDataVerifier), ServiceType.Singleton, SupportedContainers.Plugin)]
public class SensitiveDataVerifier : ISensitiveDataVerifier
{
    private readonly OsFrameworkServices.ISensitiveDataService mSensitiveDataService;

    public SensitiveDataVerifier(OsFrameworkServices.ISensitiveDataService sensitiveDataService)
    {
        mSensitiveDataService = sensitiveDataService;
    }

    public bool IsSensitive(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }
        else if (component is DynamicItemObject dynamicItemObject)
        {
            // The wrapper is unwrapped, so the service checks the wrapped component rather than
            // the wrapper.
            return mSensitiveDataService.IsSensitive(dynamicItemObject.Component);
        }

        return mSensitiveDataService.IsSensitive(component);
    }

    public bool IsSensitive(MemberDescriptor memberDescriptor)
    {
        if (memberDescriptor == null)
        {
            throw new ArgumentNullException(nameof(memberDescriptor));
        }

        return mSensitiveDataService.IsSensitive(memberDescriptor);
    }

    public bool IsInherentlySensitive(IComponent component)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        // A component that does not implement ISensitiveControl is never inherently sensitive.
        return component is ISensitiveControl sensitiveControl && sensitiveControl.InherentlySensitive;
    }

    public bool IsExtendedSensitiveProperty(MemberDescriptor memberDescriptor)
    {
        if (memberDescriptor == null)
        {
            throw new ArgumentNullException(nameof(memberDescriptor));
        }

        // The name is compared ignoring case, so any casing of the Sensitive extended-property
        // name matches.
        return memberDescriptor.Name.EqualsIgnoreCase(OsDesign.ExtendedProperty.Sensitive);
    }
}
