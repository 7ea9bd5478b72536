/*
 * Log category passed with remoting errors, as in ProxyObject's event handling.
 */
namespace Torrovio.Shared.Remoting.Common
{
    public static class RemotingLoggerConstants
    {
        public static readonly string Remoting = "Remoting";
    }
}
