/*
 * Fourth round: message words at 7i mod 16 (0, 7, 14, 5, ...), the mix c ^ (b | ~d), rotations 6,
 * 10, 15 and 21 from RemainSum, and sine entries 48-63.
 */
namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class TransformerI : HashTransformerBase
  {
    public TransformerI( Digest digest )
      : base( digest )
    {
    }

    public override void GetTransValues( uint i )
    {
      K = 7 * i % 0x10;
      I = i + 0x31;
      S = RemainSum( i );
    }

    public override uint TransformValues( uint a, uint b, uint c, uint d )
    {
      return b + ByteHelper.RotateLeft( ( a + ( c ^ ( b | ~d ) ) ) + mDigest.XBlock[(int)K] + BinSin( I - 1 ), S );
    }
  }
}
