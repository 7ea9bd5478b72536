/*
 * Loads an optional broker assembly from the folder of the executing assembly during type
 * initialization. It exposes the first type found there that implements
 * IDynamicSessionManagementService as one shared instance. The static constructor runs this search
 * exactly once. IsAvailable and DynamicSessionManagementService only read the resulting field,
 * which stays null if the file is absent, no type implements the interface, or loading throws.
 */
using System.IO;
using System.Reflection;
using RaltaRix.Diagnostics;

namespace RaltaRix.AutomationBroker;

/// <summary>
/// A factory to provide references to various AutomationBroker services.
/// </summary>
public static class AutomationBrokerServicesFactory
{
    static AutomationBrokerServicesFactory()
    {
        Diagnostic.TraceVerbose(TraceCategory.AUTOMATION_BROKER, "AutomationBrokerServicesFactory starting");

        mDynamicSessionManagementServiceInstance = null;

        GetDynamicSessionManagementServiceInstance();

        if (DynamicSessionManagementService == null)
        {
            Diagnostic.TraceWarning(TraceCategory.AUTOMATION_BROKER, "AutomationBrokerServicesFactory not found");
        }
    }

    public static bool IsAvailable
    {
        get
        {
            return mDynamicSessionManagementServiceInstance != null;
        }
    }

    public static IDynamicSessionManagementService DynamicSessionManagementService
    {
        get
        {
            return mDynamicSessionManagementServiceInstance;
        }
    }

    private static void GetDynamicSessionManagementServiceInstance()
    {

        try
        {
            var path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    ASSEMBLY_NAME);

            // A missing file is not treated as an error; the factory simply reports itself
            // unavailable.
            var assembly = File.Exists(path) ? Assembly.LoadFrom(path) : null;

            if (assembly == null)
            {
                mDynamicSessionManagementServiceInstance = null;
                return;
            }

            // find all classes implementing IDynamicSessionManagementService
            System.Type serviceImpl = null;
            foreach (var t in assembly.GetTypes())
            {
                foreach (var i in t.GetInterfaces())
                {
                    // Matches on the interface's full name rather than on type identity, so an
                    // implementation bound to another loaded copy of the interface assembly is
                    // still found.
                    if (i.FullName.Equals(typeof(IDynamicSessionManagementService).FullName))
                    {
                        serviceImpl = t;
                        break;
                    }
                }
                // Only the first implementing type is used; this second break ends the outer loop
                // once the inner loop has found a match.
                if (serviceImpl != null)
                {
                    break;
                }
            }

            // create instance
            if (serviceImpl != null)
            {
                // CreateInstance uses the public parameterless constructor, and the as cast yields
                // null if the object is not this context's interface type, leaving the factory
                // unavailable.
                mDynamicSessionManagementServiceInstance =
                        assembly.CreateInstance(serviceImpl.FullName) as IDynamicSessionManagementService;
            }
        }
        catch (System.Exception e)
        {
            // Any failure, for example a type load error from GetTypes or a missing constructor,
            // is published and leaves the service null instead of failing type initialization.
            Diagnostic.PublishException(e, null);
            mDynamicSessionManagementServiceInstance = null;
        }
    }
    private const string ASSEMBLY_NAME = "RaltaRix.AutomationBroker.dll";
    /// <summary>
    /// Written only while the static constructor runs; null means no broker service could be
    /// loaded.
    /// </summary>
    private static IDynamicSessionManagementService mDynamicSessionManagementServiceInstance;
}
