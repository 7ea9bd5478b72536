/*
 * Numbers the this pointer as 0 and the first five arguments 1 to 5.
 */
using RaltaRix.Translators;

namespace Torrovio.MethodDataEnums
{
  // Do not change the order of these values!
  internal enum Common
  {
    ThisPtr = 0,
    Arg0 = 1,
    Arg1 = 2,
    Arg2 = 3,
    Arg3 = 4,
    Arg4 = 5
  }
}
