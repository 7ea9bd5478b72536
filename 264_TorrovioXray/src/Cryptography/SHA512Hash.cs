/*
 * Hashes a string with SHA-512 over its UTF-8 bytes and returns the digest as 128 uppercase hex
 * digits with no separators, prefixed by the HASH_IDENTIFIER constant.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Torrovio.Xray.Cryptography
{
  public static class SHA512Hash
  {
    private const string HASH_IDENTIFIER = "NTSH0-";

    public static string Hash( string input )
    {
      string hash = string.Empty;

      using( var sha512 = new SHA512CryptoServiceProvider() )
      {
        var hashInBytes = sha512.ComputeHash( Encoding.UTF8.GetBytes( input ) );
        // BitConverter yields pairs such as "AB-CD"; removing the dashes leaves exactly two hex
        // digits per byte.
        hash = BitConverter.ToString( hashInBytes ).Replace( "-", string.Empty );
      }

      return HASH_IDENTIFIER + hash;
    }
  }
}
