/*
 * Lets a value supply its own display text for a given alias name.
 */
namespace RaltaRix.Adapters;

public interface ICustomDesignValue
{
    string GetCustomDisplayValue(string aliasName);
}
