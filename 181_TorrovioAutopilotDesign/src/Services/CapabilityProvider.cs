/*
 * Turns capability names into instances. It finds the interface named "I" + name + "Capability"
 * among this assembly's interfaces that derive from ICapability, then asks the DI provider for an
 * instance of it. The interface query and each name-to-type result are cached on first use, misses
 * included. GetCapabilityTypes separately lists the concrete, non-abstract capability classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Core.AssemblyServices;
using Torrovio.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
///     Represents a provider for capabilities.
/// </summary>
[Service(typeof(ICapabilityProvider), ServiceType = ServiceType.Singleton, Containers = SupportedContainers.DOT_NET | SupportedContainers.Studio)]
public class CapabilityProvider : ICapabilityProvider
{
    /// <summary>
    ///     The suffix of capability interface names.
    /// </summary>
    private const string CAPABILITY_SUFFIX = "Capability";

    /// <summary>
    ///     Initializes a new instance of the <see cref="CapabilityProvider" /> class.
    /// </summary>
    /// <param name="diProvider">The DI container provider.</param>
    /// <param name="assemblyHelperService">The assembly helper service.</param>
    /// <param name="logger">The logger.</param>
    public CapabilityProvider(Shared.IDIProvider diProvider, IAssemblyHelperService assemblyHelperService,
        Shared.ILogger logger)
    {
        mDIProvider = diProvider;
        mAssemblyHelperService = assemblyHelperService;
        mLogger = logger;
        mTypeFromName = [];
    }

    /// <summary>
    ///     Gets the available capability types.
    /// </summary>
    public IEnumerable<Type> GetCapabilityTypes()
    {
        if (mCapabilityTypes != null)
        {
            return mCapabilityTypes;
        }

        // Where is deferred, so the cached value is a query and its filter runs again every time a
        // caller enumerates it.
        mCapabilityTypes = mAssemblyHelperService.CreateWrapper(GetType().Assembly).GetTypes()
            .Where(t => !t.IsInterface && !t.IsAbstract && typeof(ICapability).IsAssignableFrom(t));

        return mCapabilityTypes;
    }

    /// <summary>
    ///     Gets the specified capability.
    /// </summary>
    /// <param name="capabilityName">The name of the capability, e.g. Chat.</param>
    public ICapability GetCapability(string capabilityName)
    {
        // Null or empty names throw, which callers hit when they pass an empty default name.
        if (string.IsNullOrEmpty(capabilityName))
        {
            throw new ArgumentNullException(nameof(capabilityName));
        }

        if (mInterfaceTypes == null)
        {
            // Use assembly helper to support .NET core
            var designAssembly = mAssemblyHelperService.CreateWrapper(GetType().Assembly);
            // Built once on first use and, like the type list, stored as a deferred query over the
            // wrapped assembly's types.
            mInterfaceTypes = designAssembly.GetTypes()
                .Where(t => t.IsInterface && typeof(ICapability).IsAssignableFrom(t));
        }

        // Attempt to get cached type so we avoid looking it up every time
        if (!mTypeFromName.TryGetValue(capabilityName, out Type type))
        {
            // For example, "Chat" looks up "IChatCapability" by simple name. SingleOrDefault
            // throws InvalidOperationException if two such interfaces share that name.
            type = mInterfaceTypes.SingleOrDefault(t => t.Name == "I" + capabilityName + CAPABILITY_SUFFIX);
            // Add without Lock since this method is accessed by single thread only
            mTypeFromName.Add(capabilityName, type);
        }

        if (type == null)
        {
            mLogger.LogWarning<CapabilityProvider>(StudioLoggerConsts.AUTOPILOT,
                "Unable to find capability named: '" + capabilityName + "'");
            return null;
        }

        // Resolution goes through the interface type, so the concrete class and its lifetime come
        // from the DI registrations.
        return (ICapability)mDIProvider.GetInstance(type);
    }

    #region Private Member

    private readonly Shared.IDIProvider mDIProvider;
    private readonly IAssemblyHelperService mAssemblyHelperService;
    private readonly Shared.ILogger mLogger;

    private IEnumerable<Type> mCapabilityTypes;
    private IEnumerable<Type> mInterfaceTypes;
    private readonly Dictionary<string, Type> mTypeFromName;


    #endregion
}
