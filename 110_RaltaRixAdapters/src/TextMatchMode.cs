/*
 * How text is compared: six positive modes, then their negated forms; Simple is zero, so it is the
 * default.
 */
namespace RaltaRix.Adapters
{
    public enum TextMatchMode
    {
        Simple,
        Contains,
        StartsWith,
        EndsWith,
        Wildcard,
        Regex,
        IsNotSimple,
        DoesNotContain,
        DoesNotStartWith,
        DoesNotEndWith,
        IsNotRegex,
        IsNotWildcard
    }
}
