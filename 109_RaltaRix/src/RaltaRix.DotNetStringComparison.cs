/*
 * Values 0 to 5 match System.StringComparison; None (6) adds an option for no comparison mode.
 */
namespace RaltaRix;

public enum DotNetStringComparison
{
    CurrentCulture = 0,
    CurrentCultureIgnoreCase = 1,
    InvariantCulture = 2,
    InvariantCultureIgnoreCase = 3,
    Ordinal = 4,
    OrdinalIgnoreCase = 5,
    None = 6,
}
