/*
 * Decides whether a scoped automation component acts as a property getter or setter. The
 * automation's component name must end in "_Get" or "_Set" (any case), and the text before the
 * suffix becomes the property name. The first dynamic method the reflector reports for the design
 * component supplies the signature: a getter needs a non-void return and no parameters, and a
 * setter needs a void return and exactly one parameter. IsPropertyAutomation first applies two
 * gates, a scoped check and a stored path whose directory ends in "_Properties_", and then defers
 * to the getter and setter tests.
 */
using Torrovio.RaltaRix;
using RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using System.IO;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services;

[RaltaRix.Service(typeof(IAutomationMemberInfoService), ServiceType.Transient, SupportedContainers.Contained | SupportedContainers.Runtime | SupportedContainers.Studio)]
public class AutomationMemberInfoService : IAutomationMemberInfoService
{
    protected internal const string GETTER_SUFFIX = "_Get";
    protected internal const string SETTER_SUFFIX = "_Set";
    protected internal const string PROPERTIES_DIRECTORY = "_Properties_";

    private readonly IScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IReflectorService mReflectorService;
    private readonly IProjectContentService mProjectContentService;

    public AutomationMemberInfoService(
        IScopedAutomationHelper scopedAutomationHelper,
        IComponentInfoService componentInfoService,
        IComponentDictionaryService componentDictionaryService,
        IReflectorService reflectorService,
        IProjectContentService projectContentService)
    {
        mScopedAutomationHelper = scopedAutomationHelper;
        mComponentInfoService = componentInfoService;
        mComponentDictionaryService = componentDictionaryService;
        mReflectorService = reflectorService;
        mProjectContentService = projectContentService;
    }

    /// <summary>
    /// Succeeds only for a "_Get"-suffixed name backed by a parameterless, non-void method.
    /// </summary>
    public bool TryGetGetterInfo(string automationId, out string propertyName, out MethodInfo methodInfo)
    {
        if (string.IsNullOrWhiteSpace(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        // The outs must be assigned before any return. propertyName may already hold the trimmed
        // name when a later check returns false.
        methodInfo = null!;
        propertyName = null!;

        var componentId = new ComponentIdentity(automationId);
        var containerName = mComponentInfoService.GetName(componentId);

        if (!containerName.EndsWith(GETTER_SUFFIX, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // The range slice drops the suffix: "Speed_Get" gives "Speed". A name that is only "_get"
        // leaves an empty string and returns false below.
        propertyName = containerName[..^GETTER_SUFFIX.Length];

        if (string.IsNullOrEmpty(propertyName))
        {
            return false;
        }

        // throwIfNotFound: true means a missing design component raises an exception instead of
        // returning false, even after the name test passed.
        var designComponent = mComponentDictionaryService.GetDesignComponentNoStart(componentId, throwIfNotFound: true);

        // Only the first dynamic method is examined; any others are ignored.
        methodInfo = mReflectorService
                        .GetDynamicMethods(designComponent)
                        .FirstOrDefault()!;

        if (methodInfo == null)
        {
            return false;
        }

        if (methodInfo.ReturnType == typeof(void))
        {
            return false;
        }

        return methodInfo.GetParameters().Length == 0;
    }

    /// <summary>
    /// Mirrors TryGetGetterInfo with the "_Set" suffix. It accepts only a void method with exactly
    /// one parameter, whose type ScopedMemberInfoProvider later compares with the getter's return
    /// type.
    /// </summary>
    public bool TryGetSetterInfo(string automationId, out string propertyName, out MethodInfo methodInfo)
    {
        if (string.IsNullOrWhiteSpace(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        methodInfo = null!;
        propertyName = null!;

        var componentId = new ComponentIdentity(automationId);
        var containerName = mComponentInfoService.GetName(componentId);

        if (!containerName.EndsWith(SETTER_SUFFIX, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        propertyName = containerName[..^SETTER_SUFFIX.Length];

        if (string.IsNullOrEmpty(propertyName))
        {
            return false;
        }

        var designComponent = mComponentDictionaryService.GetDesignComponentNoStart(componentId, throwIfNotFound: true);

        methodInfo = mReflectorService
            .GetDynamicMethods(designComponent)
            .FirstOrDefault()!;

        if (methodInfo == null)
        {
            return false;
        }

        if (methodInfo.ReturnType != typeof(void))
        {
            return false;
        }

        return methodInfo.GetParameters().Length == 1;
    }

    /// <summary>
    /// Cheap checks run first; the reflection-based getter and setter tests run last.
    /// </summary>
    public bool IsPropertyAutomation(string automationId)
    {
        if (string.IsNullOrWhiteSpace(automationId))
        {
            throw new ArgumentNullException(nameof(automationId));
        }

        if (!mScopedAutomationHelper.IsScoped(automationId))
        {
            return false;
        }

        if (!mProjectContentService.TryGetPathById(automationId, out var path))
        {
            return false;
        }

        // Takes the containing directory: "a/_Properties_/Speed_Get" gives "a/_Properties_", which
        // passes the suffix test below.
        var rootDirectory = Path.GetDirectoryName(path);

        if (!rootDirectory.EndsWithIgnoreCase(PROPERTIES_DIRECTORY))
        {
            return false;
        }

        // Short-circuits, so the setter test runs only when the getter test fails.
        return TryGetGetterInfo(automationId, out _, out _) || TryGetSetterInfo(automationId, out _, out _);
    }
}
