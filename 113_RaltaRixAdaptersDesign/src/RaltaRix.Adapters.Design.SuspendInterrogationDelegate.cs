/*
 * Internal callback signature that receives a title and an allowInterrogation flag.
 */
namespace RaltaRix.Adapters.Design
{
    internal delegate void SuspendInterrogationDelegate(string title, bool allowInterrogation);
}
