/*
 * Word helpers for the custom digest: a 32-bit left rotation, and conversion of digest words into
 * a hex string that lists each word's bytes in little-endian order.
 */
using System.Net;

namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class ByteHelper
  {
    public static uint RotateLeft( uint uiNumber, ushort shift )
    {
      // Bits shifted out at the top re-enter at the bottom; the transformers only pass shifts
      // between 4 and 23.
      return ( uiNumber >> (32 - shift) ) | ( uiNumber << shift );
    }

    public static string ReverseByteStrings( uint[] uiNumbers )
    {
      var result = string.Empty;
      foreach( var number in uiNumbers )
      {
        // Each word is byte-swapped, then written as eight uppercase hex digits, so 0x67452301
        // becomes "01234567" on a little-endian host.
        result += $"{LittleToBigEndian( number ):X8}";
      }

      return result;
    }

    public static uint LittleToBigEndian( uint uiNumber )
    {
      // HostToNetworkOrder reverses the byte order on little-endian hosts and leaves it unchanged
      // on big-endian ones.
      return (uint)IPAddress.HostToNetworkOrder((int)uiNumber);
    }
  }
}
