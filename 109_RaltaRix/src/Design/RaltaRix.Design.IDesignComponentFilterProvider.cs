/*
 * Returns the collection of component ids to filter out.
 */
namespace RaltaRix.Design;

public interface IDesignComponentFilterProvider
{
    ComponentIdentityCollection GetFilteredOutIds();
}
