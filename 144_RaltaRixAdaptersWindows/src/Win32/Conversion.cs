namespace RaltaRix.Interop.External.Windows
{
	/// <summary>
	/// Splits the 32 bit values of window messages (WPARAM, LPARAM, LRESULT) into their 16 bit halves.
	/// </summary>
	public static class Conversion
	{
		/// <summary>The low-order word, as LOWORD does.</summary>
		public static int LoWord(int value)
		{
			return value & 0xFFFF;
		}

		/// <summary>Packs two 16 bit values into one, as MAKELONG (MAKELPARAM) does.</summary>
		public static int MakeInt(int low, int high)
		{
			return (high << 16) | (low & 0xFFFF);
		}

		/// <summary>The high-order word, as HIWORD does.</summary>
		public static int HiWord(int value)
		{
			return (value >> 16) & 0xFFFF;
		}
	}
}
