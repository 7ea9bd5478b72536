/*
 * Checks Windows role membership by role name or by built-in role.
 */
namespace Torrovio.Controls.Services {

    using System.Security.Principal;

    public interface IWindowsPrincipalWrapper {
        bool IsInRole( string role );

        bool IsInRole( WindowsBuiltInRole role );
    }
}
