/*
 * Answers whether a member of an instance should get comparison priority.
 */
using System.Reflection;

namespace Torrovio.Automation.Design.Services
{
    public interface IComparisonPriorityService
    {
        bool GetComparePriority(object instance, MemberInfo memberInfo);
    }
}
