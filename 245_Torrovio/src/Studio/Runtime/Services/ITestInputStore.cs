/*
 * Supplies default input values for a method's parameters, together with the parameter names.
 */
using System.Reflection;

namespace Torrovio.Studio.Runtime.Services
{
    public interface ITestInputStore
    {
        object[] GetDefaultInputValues(MethodInfo methodInfo, out string[] paramNames);
    }
}
