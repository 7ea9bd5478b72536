namespace Torrovio.Remoting.InvokeStructs;

/// <summary>
/// How the arguments of a raised event arrive and must be brought to the parameter types of the subscribed delegates.
/// </summary>
public enum ConvertArgsType
{
    /// <summary>The arguments already have the delegate's parameter types.</summary>
    None,
    /// <summary>The arguments were read from IPC variants.</summary>
    Variant,
    /// <summary>The arguments were read from JSON.</summary>
    Json
}
