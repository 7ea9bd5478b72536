using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Call Initialize with the adapter before GetAllowableMatchRules. The allowed rules depend on both
/// the control and the target type.
/// </summary>
public interface IMatchRuleTypeEntryLoaderService
{
    /// <summary>
    /// Initializes the service with the adapter
    /// </summary>
    /// <param name="adapter">The adapter</param>
    void Initialize(IAdapter adapter);

    /// <summary>
    /// Gets all applicable match rules for the given target type.
    /// </summary>
    /// <param name="control">The control to which the target belongs.</param>
    /// <param name="targetType">The target type.</param>
    /// <returns></returns>
    ICollection<IMatchRuleTypeEntry> GetAllowableMatchRules(IMatchControl control, Type targetType);
}
