/*
 * Reads the TargetDescriptionAttribute instances declared on a member, including those inherited
 * from base members.
 */
using System.Reflection;
using RaltaRix.Adapters;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(ITargetDescriptionAttributeService), ServiceType.Design, SupportedContainers.Designer | SupportedContainers.Studio)]
public class TargetDescriptionAttributeService : ITargetDescriptionAttributeService
{
    public IEnumerable<TargetDescriptionAttribute>? GetTargetDescriptionAttributes(MemberInfo element)
    {
        // A null member returns null rather than an empty sequence.
        return element == null 
            ? null 
            : Attribute.GetCustomAttributes(element, typeof(TargetDescriptionAttribute), true) as IEnumerable<TargetDescriptionAttribute>;
    }
}
