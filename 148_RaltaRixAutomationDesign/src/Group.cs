using System;
using System.ComponentModel;
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
	/// <summary>
	/// A group (sub-graph) of blocks, links and comments on the automation designer. It is a component of the
	/// design, so that making and removing it can be undone.
	/// </summary>
	[ToolboxItem(false)]
	[DesignTimeVisible(false)]
	public class Group : GoSubGraph, IComponent
	{
		private readonly AutomationDocument mDocument;

		public Group(AutomationDocument document)
		{
			mDocument = document;
		}

		public ISite Site { get; set; }

		public event EventHandler Disposed;

		/// <summary>
		/// Moves the members of the group back to where the group stands (its parent group or the document) and
		/// selects them on the view.
		/// </summary>
		public static void Ungroup(Group group, AutomationDesignerControl view)
		{
			if (group == null)
				throw new ArgumentNullException("group");
			group.Expand();
			System.Collections.Generic.List<GoObject> list = new System.Collections.Generic.List<GoObject>();
			foreach (GoObject child in group)
			{
				if (child is IGoIdentifiablePart)
					list.Add(child);
			}
			foreach (GoObject child in list)
			{
				group.Remove(child);
				if (group.Parent != null)
					group.Parent.Add(child);
				else
					(group.Document ?? group.mDocument).Add(child);
			}
			if (view != null)
			{
				view.Selection.Clear();
				view.Selection.AddRange(list);
			}
		}

		public void Dispose()
		{
			Disposed?.Invoke(this, EventArgs.Empty);
		}
	}
}
