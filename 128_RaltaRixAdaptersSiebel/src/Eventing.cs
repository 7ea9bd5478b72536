/*
 * Declares the handler signatures for Siebel list and navigation events; list events come in plain
 * and Cancel pairs, and a Cancel handler receives args it can use to veto the action.
 */
namespace RaltaRix.Adapters.Siebel
{
	#region List Delegates
	public delegate void SiebelListColumnSortEventHandler(object sender, SiebelListColumnSortEventArgs args);
	public delegate void SiebelListColumnSortCancelEventHandler(object sender, SiebelListColumnSortCancelEventArgs args);
	public delegate void SiebelListRowEventHandler(object sender, SiebelListRowEventArgs args);
	public delegate void SiebelListRowCancelEventHandler(object sender, SiebelListRowCancelEventArgs args);
	public delegate void SiebelListCellEventHandler(object sender, SiebelListCellEventArgs args);
	public delegate void SiebelListCellCancelEventHandler(object sender, SiebelListCellCancelEventArgs args);
	#endregion
	#region Nav Delegates
	public delegate void SiebelNavEventHandler(object sender, SiebelNavEventArgs args);
	#endregion
}
