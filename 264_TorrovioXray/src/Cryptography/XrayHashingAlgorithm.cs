/*
 * Lists the hashing algorithms Xray code can choose between: PMD and SHA512.
 */
namespace Torrovio.Xray.Cryptography
{
    public enum XrayHashingAlgorithm
    {
        PMD,
        SHA512
    }
}
