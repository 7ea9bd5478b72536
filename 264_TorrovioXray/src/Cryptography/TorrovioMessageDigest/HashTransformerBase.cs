/*
 * Shared state and helpers for the four round transformers. Before each step the digest calls
 * GetTransValues, which sets K (the XBlock word index), S (the rotation amount) and I (a one-based
 * sine-table index); TransformValues then uses them. The sine table is static and shared by every
 * instance.
 */
using System;

namespace Torrovio.Xray.Cryptography.TorrovioMessageDigest
{
  internal abstract class HashTransformerBase
  {
    protected Digest mDigest;

    public uint K;
    public ushort S;
    public uint I;
    /// <summary>
    /// Filled lazily; a zero entry means the value has not been computed yet.
    /// </summary>
    private static uint[] mBinSinArray = new uint[0x40];

    public abstract void GetTransValues( uint i );
    public abstract uint TransformValues( uint a, uint b, uint c, uint d );

    public HashTransformerBase( Digest digest)
    {
      mDigest = digest;
    }

    protected static uint BinSin( uint i )
    {
      if( mBinSinArray[(int)i] == 0 )
      {
        uint result = (uint)Math.Floor( 4294967296.0 * Math.Abs( Math.Sin( i + 1.0 ) ) );
        mBinSinArray[(int)i] = result;
      }
      return mBinSinArray[(int)i];
    }

    protected ushort RemainSum( uint i )
    {
      var position = i % 4;
      // (p + 3)(p + 4) / 2 for p = i % 4 gives 6, 10, 15 and 21. TransformerI uses these directly
      // and TransformerG uses them minus one.
      return (ushort)( ( ( position + 3 ) * ( position + 4 ) ) / 2 );
    }
  }
}
