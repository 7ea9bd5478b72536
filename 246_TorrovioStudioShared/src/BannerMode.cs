/*
 * Severity levels a banner can show: informational, warning or error.
 */
namespace Torrovio.Studio.Shared
{
    public enum BannerMode
    {
        Info,
        Warning,
        Error
    }
}
