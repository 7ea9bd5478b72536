/*
 * Lets an object supply its own tooltip text.
 */
namespace RaltaRix.Adapters;

public interface ICustomTooltipProvider
{
    string GetCustomTooltip();
}
