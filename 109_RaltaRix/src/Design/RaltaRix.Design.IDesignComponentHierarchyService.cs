/*
 * Adds and removes design components in a hierarchy through solution items, and refreshes one by
 * its id.
 */
namespace RaltaRix.Design;

public interface IDesignComponentHierarchyService
{
    void AddDesignComponent(global::RaltaRix.Solution.IDesignComponentSolutionItem dcItem);
    void RemoveDesignComponent(global::RaltaRix.Solution.IDesignComponentSolutionItem dcItem);
    void RefreshDesignComponent(ComponentIdentity dcId);
}
