/*
 * Extension roles: primary, secondary or design-time.
 */
namespace RaltaRix.Design;

public enum ExtensionType
{
    Primary,
    Secondary,
    DesignTime
}
