/*
 * Auto is zero, so an unset Scrolling value means Auto.
 */
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    public enum Scrolling
    {
        Auto,

        Yes,

        No,
    }
}
