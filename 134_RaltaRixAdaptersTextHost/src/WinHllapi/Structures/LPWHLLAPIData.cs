/*
 * Managed layout of an HLLAPI data block: a 16-bit version followed by an inline description
 * string of fixed width.
 */
namespace RaltaRix.Adapters.Text.Host.WinHllapi.Structures
{
   #region Using Directives

   using System.Runtime.InteropServices;

   #endregion
   public struct LPWHLLAPIDATA
	{
		[MarshalAs(UnmanagedType.U2)]
		public short Version;

		#region Constants

		public const int WHLLDESCRIPTION_LEN = 128;

		#endregion Constants

		#region Public members

		/// <summary>
		/// ByValTStr reserves WHLLDESCRIPTION_LEN (128) characters in place, and one of them holds
		/// the terminator, so at most 127 characters of Description are kept.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = WHLLDESCRIPTION_LEN)]
		public string Description;

		#endregion Public members
	}
}
