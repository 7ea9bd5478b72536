using System;
using System.Globalization;

namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class Digest
  {
    public uint A;
    public uint B;
    public uint C;
    public uint D;
    public uint[] XBlock = new uint[0x10];

    public Digest()
    {
      // Starting words: B = 0x67452301 + 0x88888888 = 0xEFCDAB89, C = ~A = 0x98BADCFE, D =
      // 0x98BADCFE - 0x88888888 = 0x10325476.
      A = 0x67452301;
      B = A + 0x88888888;
      C = ~A;
      D = C - 0x88888888;
    }

    /// <summary>
    /// Copies only the four words; the copy gets its own zeroed XBlock, which is enough because it
    /// is only used to add the pre-block words back.
    /// </summary>
    public Digest( Digest digest )
    {
      A = digest.A;
      B = digest.B;
      C = digest.C;
      D = digest.D;
    }

    public bool IsEqual( Digest digest )
    {
      if( digest == null )
      {
        throw new ArgumentNullException( "digest" );
      }
      return ( ( ( digest.A == A ) && ( digest.B == B ) ) && ( digest.C == C ) ) && ( digest.D == D );
    }

    public override string ToString()
    {
      // A state whose four words are all zero renders as an empty string rather than 32 zeros.
      if( !IsEmpty() )
      {
        return ByteHelper.ReverseByteStrings( new[] { A, B, C, D } );
      }

      return string.Empty;
    }

    internal static Digest CreateDigestFromHash( string hash )
    {
      Digest digest = null;
      uint aVal, bVal, cVal, dVal;
      
      // The non-short-circuit & makes all four TryParse calls run, so every out value is assigned.
      // A string shorter than 32 characters throws from Substring, and any group that is not hex
      // leaves the result null.
      if( ( uint.TryParse( hash.Substring( 0, 8 ), NumberStyles.HexNumber, null, out aVal ) &
           uint.TryParse( hash.Substring( 8, 8 ), NumberStyles.HexNumber, null, out bVal ) &
           uint.TryParse( hash.Substring( 16, 8 ), NumberStyles.HexNumber, null, out cVal ) &
           uint.TryParse( hash.Substring( 0x18, 8 ), NumberStyles.HexNumber, null, out dVal )) )
      {
        // Each parsed group is byte-swapped back, so parsing ToString's output reproduces the
        // original words on a little-endian host: "01234567" parses to 0x01234567 and swaps to
        // 0x67452301.
        digest = new Digest(
          ByteHelper.LittleToBigEndian( aVal ),
          ByteHelper.LittleToBigEndian( bVal ),
          ByteHelper.LittleToBigEndian( cVal ),
          ByteHelper.LittleToBigEndian( dVal )
        );
      }

      return digest;
    }

    private Digest( uint aVal, uint bVal, uint cVal, uint dVal )
    {
      A = aVal;
      B = bVal;
      C = cVal;
      D = dVal;
    }

    internal void PerformTransFunctions()
    {
      var originalDigest = new Digest( this );
      PerformTransInternal( new TransformerF( this ) );
      PerformTransInternal( new TransformerG( this ) );
      PerformTransInternal( new TransformerH( this ) );
      PerformTransInternal( new TransformerI( this ) );
      AddValues( originalDigest );
    }

    private void PerformTransInternal( HashTransformerBase hashTransformer )
    {
      // Each step rewrites one word, rotating through A, D, C, B, and reorders the arguments so
      // that the word being replaced is always passed first. For i = 5, i % 4 = 1, so D is
      // replaced using (D, A, B, C).
      for( uint i = 0; i < 0x10; i++ )
      {
        hashTransformer.GetTransValues( i );
        switch( ( i % 4 ) )
        {
          case 0:
            A = hashTransformer.TransformValues( A, B, C, D );
            break;

          case 1:
            D = hashTransformer.TransformValues( D, A, B, C );
            break;

          case 2:
            C = hashTransformer.TransformValues( C, D, A, B );
            break;

          case 3:
            B = hashTransformer.TransformValues( B, C, D, A );
            break;
        }
      }
    }

    private void AddValues( Digest digest )
    {
      A += digest.A;
      B += digest.B;
      C += digest.C;
      D += digest.D;
    }

    internal void CopyBlock( byte[] bMsg, uint block )
    {
      // Turns the block number into a byte offset (block * 64); block 2 starts at byte 128.
      block = block << 6;
      // i runs 0, 4, ..., 60 and fills all sixteen words, so bMsg must hold at least (block + 1) *
      // 64 bytes.
      for( uint i = 0; i < 0x3d; i += 4 )
      {
        uint index = i;
        // Assembles each word little-endian: bytes 01 02 03 04 become the word 0x04030201.
        XBlock[(int)( i >> 2 )] =
          (uint)( ( ( bMsg[(int)( block + index++ )] | ( bMsg[(int)( block + index++ )] << 8 ) ) |
                   ( bMsg[(int)( block + index++ )] << 0x10 ) ) |
                 ( bMsg[(int)( block + index++ )] << 0x18 ) );
      }
    }

    private bool IsEmpty()
    {
      return ( ( ( A == 0 ) && ( B == 0 ) ) && ( C == 0 ) && D == 0 );
    }
  }
}
