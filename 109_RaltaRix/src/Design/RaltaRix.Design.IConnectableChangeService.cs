namespace RaltaRix.Design;

/// <summary>
/// The interface for registering for events when a connectable object is added or removed.
/// Specifically as it applies to global scope.
/// </summary>
public interface IConnectableChangeService
{
    /// <summary>
    /// Raised when a connectable component is added to the global scope.
    /// </summary>
    event ConnectableEventHandler ConnectableAdded;
    /// <summary>
    /// Raised when a connectable component is removed from the global scope.
    /// </summary>
    event ConnectableEventHandler ConnectableRemoved;
}
