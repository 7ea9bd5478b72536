/*
 * Exposes a Windows account's name, authentication type and status flags, and hands out the
 * underlying WindowsIdentity for anything else.
 */
namespace Torrovio.Controls.Services {

    using System.Security.Principal;

    public interface IWindowsIdentityWrapper {
        string AuthenticationType { get; }

        bool IsAnonymous { get; }

        bool IsAuthenticated { get; }

        bool IsGuest { get; }

        bool IsSystem { get; }

        string Name { get; }

        WindowsIdentity Identity { get; }
    }
}
