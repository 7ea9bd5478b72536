/*
 * Second round: the message word index steps by five (1, 6, 11, 0, ...), and the mix (b & d) | (c
 * & ~d) takes b where d is set and c elsewhere.
 */
namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal class TransformerG : HashTransformerBase
  {
    public TransformerG( Digest digest)
      : base( digest )
    {
    }

    public override void GetTransValues( uint i )
    {
      K = ( 5 * i + 1 ) % 0x10;
      I = i + 0x11;
      // RemainSum minus one gives rotations 5, 9, 14, 20, while I = i + 17 selects sine entries
      // 16-31.
      S = (ushort)( RemainSum( i ) - 1 );
    }

    public override uint TransformValues( uint a, uint b, uint c, uint d )
    {
      return b + ByteHelper.RotateLeft( ( a + ( ( b & d ) | ( c & ~d ) ) ) + mDigest.XBlock[(int)K] + BinSin( I - 1 ),
        S );
    }
  }
}
