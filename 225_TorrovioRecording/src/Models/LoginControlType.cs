/*
 * Role of a control in a recorded login sequence; None means it has no such role.
 */
namespace Torrovio.Recording.Models
{
    public enum LoginControlType
    {
        None,

        UserName,

        Password,

        Login
    }
}
