/*
 * Selects which categories FindCategory searches by filtering on IsDependent.
 */
namespace Torrovio.ObjectExplorer.Models;

public enum FindCategoryMode
{
    Any = 0,

    // Search only in Dependent categories.
    Dependent = 1,

    // Search only in design component categories.
    DesignComponent = 2
}
