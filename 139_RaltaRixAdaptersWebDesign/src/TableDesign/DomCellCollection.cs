/*
 * Wraps each cell taken from the underlying element collection in a DomCell the first time it is
 * read.
 */
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
	public class DomCellCollection : DomCollection
	{
		public DomCellCollection(object domCollection)
			: base(domCollection)
		{
		}

		protected override object CreateWrapper(object domObject)
		{
			return new DomCell(domObject);
		}
	}
}
