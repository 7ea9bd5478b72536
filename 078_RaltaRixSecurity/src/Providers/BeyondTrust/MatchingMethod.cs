/*
 * Names two matching modes; an unset MatchingMethod defaults to Application (value 0).
 */
namespace RaltaRix.Security.Providers.BeyondTrust
{
    public enum MatchingMethod
    {
        Application,

        AccountName
    }
}
