/*
 * Checks a set of members for an error and returns the error text through the out parameter.
 */
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation.Design
{
    public interface IErrorValidator
    {
        bool HasError(IEnumerable<MemberInfo> members, out string error);
    }
}
