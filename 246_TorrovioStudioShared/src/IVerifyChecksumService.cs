namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Checks the checksums of the project's files, when that check is enabled.
    /// </summary>
    public interface IVerifyChecksumService
    {
        void VerifyChecksums();

        bool IsEnabled();
    }
}
