using System.Runtime.InteropServices;

namespace RaltaRix.Controls.Design.Data
{
	/// <summary>
	/// The Windows OLE DB data links dialog (a COM class); <see cref="ConnectionStringEditor"/> prompts
	/// for a connection string through it.
	/// </summary>
	[ComImport, Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829")]
	internal class DataLinksClass
	{
	}
}
