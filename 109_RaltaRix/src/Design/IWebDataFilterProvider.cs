/*
 * Exposes a filtered DataTable and DataView, a settable filter flag and an untyped ArrayList of
 * columns. The interface is marked with ComponentIndexService.
 */
using System.Collections;
using System.Data;

namespace RaltaRix.Design
{
	[ComponentIndexService]
	public interface IWebDataFilterProvider
	{
		DataTable FilteredTable
		{ get; }
		DataView FilteredView
		{ get; }
		bool IsFiltered
		{ get; set; }
		ArrayList TableColumns
		{ get; set; }
	}
}
