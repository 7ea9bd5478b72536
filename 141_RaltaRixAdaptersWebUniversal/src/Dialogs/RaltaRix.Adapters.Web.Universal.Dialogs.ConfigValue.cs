/*
 * A two-level setting scale where Lowest is 0 and Highest is 1.
 */
using RaltaRix.Adapters.Web.Universal.Common;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    public enum ConfigValue
    {
        Lowest,
        Highest
    }
}
