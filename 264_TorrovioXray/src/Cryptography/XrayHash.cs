/*
 * Dispatches a string to the SHA-512 or the custom digest implementation according to a
 * process-wide static setting.
 */
namespace Torrovio.Xray.Cryptography
{
  public static class XrayHash
  {
    /// <summary>
    /// Defaults to SHA512. A change affects every later call in the process, and the two outputs
    /// differ in form (prefixed 128 hex digits versus 32), so a stored hash only matches under the
    /// algorithm that produced it.
    /// </summary>
    public static XrayHashingAlgorithm HashingAlgorithm { get; set; } = XrayHashingAlgorithm.SHA512;

    public static string Hash( string input )
    {
      var hash = string.Empty;

      switch( HashingAlgorithm )
      {
        case XrayHashingAlgorithm.PMD:
          hash = TorrovioMessageDigest.TorrovioMessageDigestHash.Hash( input );
          break;

        case XrayHashingAlgorithm.SHA512:
          hash = SHA512Hash.Hash( input );
          break;
      }

      // Any other enum value matches no case and returns an empty string.
      return hash;
    }
  }
}
