/*
 * Computes the custom 128-bit digest of a string. The text is encoded as ASCII and padded to a
 * multiple of 64 bytes, ending with its bit length. It is then fed block by block through one
 * Digest, whose final words are rendered as 32 hex characters.
 */
using System.Collections.Generic;
using System.Text;

namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  public static class TorrovioMessageDigestHash
  {
    public static string Hash( string input )
    {
      if( input == null )
      {
        throw new System.ArgumentNullException( "input" );
      }

      return GetTorrovioMessageDigest( input ).ToString();
    }

    private static Digest GetTorrovioMessageDigest( string input )
    {
      // Characters outside ASCII are encoded as '?' before hashing.
      var bytes = Encoding.ASCII.GetBytes( input );
      var paddedBuffer = CreatePaddedBuffer( bytes );
      var digest = new Digest();
      {
        // Words = bytes / 4 and blocks = words / 16, which gives one pass per 64-byte block; the
        // padded length is always a multiple of 64.
        var wordCount = (uint)( ( paddedBuffer.Length * 8 ) / 0x20 );
        for( uint i = 0; i < ( wordCount / 0x10 ); i++ )
        {
          digest.CopyBlock( paddedBuffer, i );
          digest.PerformTransFunctions();
        }
      }

      return digest;
    }

    private static uint GetPadLength( int inputLength )
    {
      // The pad brings the bit length to 448 mod 512, leaving 64 bits for the length. For 3 bytes:
      // (960 - 24) % 512 = 424 bits = 53 bytes, and 3 + 53 + 8 = 64.
      var paddingLength = 0x3c0 - ( ( inputLength * 8 ) % 0x200 );
      var padLength = (uint)( paddingLength % 0x200 );
      // When the message already ends at 448 mod 512 (56 bytes, for example), a full 512-bit pad
      // is added, giving 56 + 64 + 8 = 128 bytes. This keeps room for the 0x80 marker.
      if( padLength == 0 )
      {
        padLength = 0x200;
      }
      return padLength;
    }

    private static byte[] CreatePaddedBuffer( byte[] bInput )
    {
      var inputLength = bInput.Length;
      var padLength = GetPadLength( inputLength );
      var originalInputSize = (ulong)inputLength * 8;
      var newInputSize = (uint)( ( inputLength + (long)( padLength / 8 ) ) + 8L );
      var wPaddedBuffer = new byte[(int)newInputSize];
      bInput.CopyTo( wPaddedBuffer, 0 );
      // Marker byte right after the message; the rest of the pad stays zero from the array
      // allocation.
      wPaddedBuffer[bInput.Length] = 0x80;
      // Writes the bit count little-endian into the last eight bytes: index 8 receives bits 0-7
      // and index 1 receives bits 56-63.
      for( var index = 8; index > 0; index-- )
      {
        wPaddedBuffer[(long)newInputSize - index] = (byte)( ( originalInputSize >> ( ( 8 - index ) * 8 ) ) & ( 0xff ) );
      }

      return wPaddedBuffer;
    }
  }
}
