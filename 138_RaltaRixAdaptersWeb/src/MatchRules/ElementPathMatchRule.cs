// A match rule the web designers create for an element found by its place in the page; it stands with the rules of its namespace.
using System.ComponentModel;
using RaltaRix.Adapters.MatchRules;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates the element's path from the top of its document: one TAG[n] a level, n counting the
	/// parent's children of that tag from 0, for example HTML[0]/BODY[0]/DIV[1]/A[0].
	/// </summary>
	[DesignerCategory("Code")][ToolboxItem(false)][MatchRule(typeof(HtmlElement))][Description("Element Path Match Rule")]
	public class ElementPathMatchRule : MatchRule
	{
		private string mPath;

		public string Path
		{
			get { return mPath; }
			set { mPath = value; }
		}

		public override bool IsMatch(ITarget target)
		{
			bool result = false;
			HtmlElement htmlElement = target as HtmlElement;
			if (htmlElement != null)
			{
				string targetPath = GetPath(htmlElement);
				result = string.Compare(Path, targetPath, true) == 0;
				if (!result)
				{
					Diagnostic.TraceInfo(TraceCategory.MATCHING, Control.Adapter, Control,
						string.Format("{0} failed - Path: {1}, Target Path: {2}", GetType().Name, Path, targetPath));
				}
			}
			return result;
		}

		public override void Initialize(IControl control, ITarget target)
		{
			Path = GetPath((HtmlElement)target);
		}

		/// <summary>
		/// Builds the path of an element by walking up its parents.
		/// </summary>
		public static string GetPath(HtmlElement element)
		{
			string path = null;
			for (HtmlElement current = element; current != null; current = current.Parent)
			{
				string tagName = (current.TagName ?? string.Empty).ToUpperInvariant();
				int index = 0;
				HtmlElement parent = current.Parent;
				if (parent != null)
				{
					foreach (HtmlElement sibling in parent.Children)
					{
						if (sibling == null || sibling.Equals(current))
							break;
						if (string.Compare(sibling.TagName, tagName, true) == 0)
							index++;
					}
				}
				string step = string.Format("{0}[{1}]", tagName, index);
				path = (path == null) ? step : step + "/" + path;
			}
			return path;
		}
	}
}
