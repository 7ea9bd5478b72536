/*
 * Exposes the identity of the running user as read-only properties plus role checks; each
 * property's Description attribute carries its meaning as metadata that reflection can read.
 */
using System.ComponentModel;
using System.Security.Principal;

namespace Torrovio.Controls.Services;

public interface ICurrentUserService
{
    [Description("Gets the type of authentication used to identify the user.")]
    string AuthenticationType { get; }

    [Description("Gets a value indicating whether the user account is identified as an anonymous account by the system.")]
    bool IsAnonymous { get; }

    [Description("Gets a value indicating whether the user has been authenticated by the system.")]
    bool IsAuthenticated { get; }

    [Description("Gets a value indicating whether the user account is identified as a Guest account by the system.")]
    bool IsGuest { get; }

    [Description("Gets a value indicating whether the user account is identified as a System account by the system.")]
    bool IsSystem { get; }

    [Description("Gets the user's logon name.")]
    string Name { get; }

    [Description("Gets the user's domain name.")]
    string UserDomain { get; }

    /// <summary>
    /// Role checks come in two forms: a role given by name, or a Windows built-in role from the
    /// WindowsBuiltInRole enum, such as Administrator.
    /// </summary>
    bool IsInRole(string role);

    bool IsInRole(WindowsBuiltInRole role);
}
