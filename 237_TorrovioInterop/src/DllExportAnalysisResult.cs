/*
 * Carries a DLL's bitness and its exports as analysis output.
 */
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Torrovio.Interop
{
	public class DllExportAnalysisResult
	{
		public bool Is64Bit = false;
		/// <summary>
		/// Stays null until a caller assigns the exports.
		/// </summary>
		public ExportInfo [] Exports = null;
	}
}
