/*
 * Designer editing is either running normally or suspended.
 */
namespace RaltaRix.Design;

public enum DesignerEditStatus
{
    Normal, Suspended
}
