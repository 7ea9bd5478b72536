/*
 * First round of the digest: its steps read message words in order 0-15 and mix them with (b & c)
 * | (~b & d), which takes bits of c where b is set and bits of d elsewhere.
 */
namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class TransformerF : HashTransformerBase
  {
    public TransformerF( Digest digest )
      : base( digest )
    {
    }

    public override void GetTransValues( uint i )
    {
      K = i;
      I = i + 1;
      // Rotations cycle 7, 12, 17, 22.
      S = (ushort)( ( 5 * ( i % 4 ) ) + 7 );
    }

    public override uint TransformValues( uint a, uint b, uint c, uint d )
    {
      return b + ByteHelper.RotateLeft( ( a + ( ( b & c ) | ( ~b & d ) ) ) + mDigest.XBlock[(int)K] + BinSin( I - 1 ),
        S );
    }
  }
}
