/*
 * Off is 0 and On is 1. PublishSource is internal and only visible inside its own assembly.
 */
namespace RaltaRix.Diagnostics
{
    public enum DiagnosticsMode { Off, On }

    internal enum PublishSource { Trace, Exception }
}
