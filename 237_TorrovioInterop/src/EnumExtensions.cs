namespace Torrovio.Interop
{
   /// <summary>
   /// Provides static methods for use on enumeration variables.
   /// </summary>
   public static class EnumExtensions
   {
      #region Public Methods

      /// <summary>
      /// Account for the absense of the HasFlag() method on Enum in .NET 3.5.
      /// </summary>
      public static bool HasFlag(this System.Enum variable, System.Enum value)
      {
          if (variable.GetType() != value.GetType())
          {
              throw new System.ArgumentException("mismatched enum types");
          }

          ulong valueBits = System.Convert.ToUInt64(value);
          ulong variableBits = System.Convert.ToUInt64(variable);
          return (variableBits & valueBits) == valueBits;
      }
      #endregion
   }
}
