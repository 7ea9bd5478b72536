/*
 * Builds MemberInfo objects for members of a connectable host, using only the host's member
 * prototypes. A method becomes a ProxyMethodInfo over a DynamicMethodInfo whose parameter and
 * return types are resolved by type name. A property becomes a ProxyPropertyInfo over a readable,
 * writable property typed as object. Methods and properties without a matching prototype give
 * null; any other member type throws.
 */
using System.ComponentModel.Design;
using System.Reflection;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;

namespace Torrovio.Citrix.Services;

[Service(typeof(IProxyMemberFactory), ServiceType.SingletonOwned, SupportedContainers.Owned)]
public class ProxyMemberFactory : IProxyMemberFactory
{
    private readonly ITypeResolutionService mTypeResolutionService;

    public ProxyMemberFactory(ITypeResolutionService typeResolutionService)
    {
        mTypeResolutionService = typeResolutionService;
    }

    public MemberInfo CreateMember(IConnectableHost connectableHost, string memberName, MemberTypes memberType)
    {
        if (connectableHost == null)
        {
            throw new ArgumentNullException(nameof(connectableHost));
        }

        if (string.IsNullOrWhiteSpace(memberName))
        {
            throw new ArgumentNullException(nameof(memberName));
        }

        switch (memberType)
        {
            case MemberTypes.Method:
            case MemberTypes.Property:
                // Both member kinds require the ContextProxy, and it is checked before any
                // prototype lookup.
                if (connectableHost.ContextProxy == null)
                {
                    throw new ApplicationException("ConnectableHost must have ContextProxy");
                }

                if (memberType == MemberTypes.Method)
                {
                    var proto = GetMethodInfo(connectableHost, memberName);
                    if (proto != null)
                    {
                        return new ProxyMethodInfo(proto);
                    }
                }

                //Properties 'fall-through' to return serializable property proxies

                if (memberType == MemberTypes.Property)
                {
                    // Names match case-sensitively, and the first matching prototype is used.
                    var proto = connectableHost.MemberPrototypes.OfType<MemberPrototype>()
                        .FirstOrDefault(p => p.MemberType == MemberTypes.Property && p.MemberName == memberName);

                    if (proto != null)
                    {
                        // The declared type is always object, whatever the prototype says, and the
                        // property is always both readable and writable.
                        var propInfo =
                            new SerializablePropertyInfo(memberName, typeof(object), true /*get*/, true /*set*/);
                        return new ProxyPropertyInfo(propInfo);
                    }
                }
                
                // Reached when no prototype of the requested kind matched the name.
                return null;
            default:
                throw new ApplicationException($"Unable to create proxy MemberInfo for '{memberType}'");
        }
    }

    private MethodInfo? GetMethodInfo(IConnectableHost connectableHost, string memberName)
    {
        var methodPrototype = connectableHost.MemberPrototypes.OfType<MemberPrototype>()
            .FirstOrDefault(p => p.MemberType == MemberTypes.Method && p.MemberName == memberName);

        if (methodPrototype == null) return null;
        
        var paramInfos = new List<DynamicParameterInfo>();
            var index = 0;
            // Each element is cast to ParameterPrototype, and index follows signature order, so
            // position 0 is the first prototype parameter.
            foreach (ParameterPrototype param in methodPrototype.Signature.ParameterPrototype)
            {
                var paramInfo = new DynamicParameterInfo(param.ParamName,
                    mTypeResolutionService.GetType(param.TypeName),
                    true, param.CanRead, index);
                paramInfos.Add(paramInfo);
                index++;
            }

            return new DynamicMethodInfo(memberName, paramInfos.ToArray(),
                mTypeResolutionService.GetType(methodPrototype.Signature.ReturnType));
    }
}
