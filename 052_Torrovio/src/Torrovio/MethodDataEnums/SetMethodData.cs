/*
 * Keys 100 to 103 for value source, property name, method def and assembly name, kept in their
 * fixed order.
 */
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Interop;

namespace Torrovio.MethodDataEnums
{
  // Do not change the order of these values!
  internal enum SetMethodData
  {
    Set_GetValueFromArgument = 100,

    PropertyName = 101,
    MethodDef = 102,
    AssemblyName = 103
  };
}
