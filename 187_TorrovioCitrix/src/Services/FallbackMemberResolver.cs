/*
 * Looks up a property, method or event by name on an object, for a remoting server to use. Both
 * arguments are checked for null or blank, then the lookup goes to the member service.
 * ContextServerFactory registers this resolver in every remoting container it builds.
 */
using System.Reflection;
using Torrovio.RaltaRix;
using RaltaRix.Reflection;
using Torrovio.Shared.Remoting.Server;

namespace Torrovio.Citrix.Services;

[Service(typeof(IFallbackMemberResolver), ServiceType.Singleton, SupportedContainers.Owned)]
public class FallbackMemberResolver : IFallbackMemberResolver
{
    private readonly IMemberService mMemberService;

    public FallbackMemberResolver(IMemberService memberService)
    {
        mMemberService = memberService;
    }

    public PropertyInfo? GetProperty(object obj, string propertyName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        if (string.IsNullOrWhiteSpace(propertyName))
        {
            throw new ArgumentNullException(nameof(propertyName));
        }

        return mMemberService.GetProperty(propertyName, obj);
    }

    public MethodInfo? GetMethod(object obj, string methodName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        if (string.IsNullOrWhiteSpace(methodName))
        {
            throw new ArgumentNullException(nameof(methodName));
        }

        // When several methods share the name, for example overloads, only the first one the
        // member service returns is used; none gives null.
        return mMemberService.GetMethod(methodName, obj).FirstOrDefault();
    }

    public EventInfo? GetEvent(object obj, string eventName)
    {
        if (obj == null)
        {
            throw new ArgumentNullException(nameof(obj));
        }

        if (string.IsNullOrWhiteSpace(eventName))
        {
            throw new ArgumentNullException(nameof(eventName));
        }

        return mMemberService.GetEvent(eventName, obj);
    }
}
