using System.ComponentModel.Design;

namespace RaltaRix.Design;

/// <summary>
/// The interface for registering events when a component is renamed.
/// </summary>
public interface IComponentRenameService
{
    /// <summary>
    ///  Fired before a component gets renamed.
    /// </summary>
    event ComponentRenamingEventHandler ComponentRenaming;
    /// <summary>
    ///  Fired after a component gets renamed.
    /// </summary>
    event ComponentEventHandler ComponentRenamed;
}
