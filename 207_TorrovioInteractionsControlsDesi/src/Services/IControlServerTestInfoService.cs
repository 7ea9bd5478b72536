/*
 * Exposes a settable user name and password as SecureString, plus a plain server URL.
 */
using System.Security;

namespace Torrovio.Interactions.Controls.Design.Services
{
    public interface IControlServerTestInfoService
    {
        SecureString UserName { get; set; }
        SecureString Password { get; set; }
        string ServerUrl { get; set; }
    }
}
