namespace Torrovio.Design.UI.Editors
{
	/// <summary>
	/// The CollectionEditor for the nodes of a tree view in the UI editor.
	/// </summary>
	public class TreeNodeCollectionEditor : CustomCollectionEditor
	{
		public TreeNodeCollectionEditor(System.Type type)
			: base(type)
		{
		}
	}
}
