/*
 * Pairs an alias name with a flag that says whether to use it.
 */
namespace RaltaRix.Design;

public interface IComponentAlias
{
    bool UseAlias
    {
        get; set;
    }
    string AliasName
    {
        get; set;
    }
}
