namespace RaltaRix.Adapters.SAP.Controls;

/// <summary>
/// Defines a contract for any Sap control that wishes to participate in the SAP "zombie detection" process. Zombie detection is required to
/// avoid Mfa-> .Net marshalling errors & exceptions.
/// </summary>
public interface ISapControl
{
    /// <summary>
    /// Determines whether the target *may* be a "zombie" (i.e. it thinks it's loaded but it's not). A negative result will
    /// result in a subsequent call to the 'RefreshManager'. We use this as a trigger to re-negotiate with the SAP bootstrap
    /// to extract a new instance of the underlying object.
    /// </summary>
    bool IsZombie { get; }
}
