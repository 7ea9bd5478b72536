/*
 * Outcome of checking a translator's signature, with NotChecked for an entry that has not been
 * examined.
 */
namespace RaltaRix.Adapters.ExpressTranslators
{
    public enum SignatureStatus
    {
        Valid,
        NotSigned,
        Invalid,
        NotChecked,
        UnsignedBuild
    }
}
