/*
 * Three report inclusion choices, with Include as the default zero value.
 */
namespace Torrovio.Core
{
    public enum ProductReportType
    {
        Include,
        AlwaysInclude,
        ExcludeFromStudio
    }
}
