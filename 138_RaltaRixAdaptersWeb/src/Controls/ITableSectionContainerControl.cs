namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>A control (a table) that holds table sections and keeps them as its dynamic properties.</summary>
	public interface ITableSectionContainerControl
	{
		void RegisterChildTableSection(TableSection childTableSection);
		void ChildTableSectionNameChanged(TableSection childTableSection);
	}
}
