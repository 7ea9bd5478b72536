/*
 * Implemented by parts whose components must be left out of a design component reset; callers can
 * only read the collection.
 */
namespace RaltaRix.Design;

/// <summary>
///  Represents the interface for excluding components from design component reset.
/// </summary>
public interface IComponentResetExcludeProvider
{
    /// <summary>
    ///  Gets the id's of the components to exclude from design component reset.
    /// </summary>
    ComponentIdentityCollection ResetExcludeList
    {
        get;
    }
}
