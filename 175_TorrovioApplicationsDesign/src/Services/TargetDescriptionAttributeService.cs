using System.Reflection;
using RaltaRix.Adapters;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(ITargetDescriptionAttributeService), ServiceType.Design, SupportedContainers.Designer)]
public class TargetDescriptionAttributeService : ITargetDescriptionAttributeService
{
    public IEnumerable<TargetDescriptionAttribute>? GetTargetDescriptionAttributes(MemberInfo element)
    {
        return element == null 
            ? null 
            : Attribute.GetCustomAttributes(element, typeof(TargetDescriptionAttribute), true) as IEnumerable<TargetDescriptionAttribute>;
    }
}
