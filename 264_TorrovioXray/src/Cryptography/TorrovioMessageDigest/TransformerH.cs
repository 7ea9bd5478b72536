/*
 * Third round: each step mixes the words with a three-way XOR and visits message words at (3i + 5)
 * mod 16, that is 5, 8, 11, 14, 1, and so on.
 */
namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class TransformerH : HashTransformerBase
  {
    public TransformerH( Digest digest)
      : base( digest )
    {
    }

    public override void GetTransValues( uint i )
    {
      K = ( 3 * i + 5 ) % 0x10;
      I = i + 0x21;
      var position = i % 4;
      // p * 7 + 4 gives 4, 11, 18 and 25; the last two are lowered by 2 to 16 and 23.
      S = (ushort)( ( position * 7 ) + 4 );
      if( position > 1 )
      {
        S -= 2;
      }
    }

    public override uint TransformValues( uint a, uint b, uint c, uint d )
    {
      return b + ByteHelper.RotateLeft( ( a + ( ( b ^ c ) ^ d ) ) + mDigest.XBlock[(int)K] + BinSin( I - 1 ), S );
    }
  }
}
