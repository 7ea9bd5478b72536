/*
 * Invokes a method by name with a string body and returns a string.
 */
using System.Windows.Forms;

namespace RaltaRix.Runtime
{
    public interface IMethodInvoker
    {
        string Invoke(string methodName, string body);
    }
}
