/*
 * Chooses which error kinds get reported. All (3) equals CredentialErrorsOnly (1) plus
 * ConnectionErrorsOnly (2), and None is 0.
 */
namespace RaltaRix.Server
{
    public enum ExceptionNotificationType
    {
        None = 0,
        CredentialErrorsOnly = 1,
        ConnectionErrorsOnly = 2,
        All = 3,
    }
}
