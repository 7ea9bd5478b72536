/*
 * Same as the cell collection, but it produces DomRow wrappers, so indexing a table's rows yields
 * rows.
 */
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class DomRowCollection : DomCollection
	{
		public DomRowCollection(object domCollection)
			: base(domCollection)
		{
		}

		protected override object CreateWrapper(object domObject)
		{
			return new DomRow(domObject);
		}
	}
}
