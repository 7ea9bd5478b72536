using System.Reflection;
using RaltaRix.Adapters;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Reads TargetDescriptionAttribute entries from a reflected member such as a method or property.
/// </summary>
public interface ITargetDescriptionAttributeService
{
    /// <summary>
    /// Gets target description attributes for the given member.
    /// </summary>
    /// <param name="element">The member</param>
    /// <returns></returns>
    IEnumerable<TargetDescriptionAttribute> GetTargetDescriptionAttributes(MemberInfo element);
}
