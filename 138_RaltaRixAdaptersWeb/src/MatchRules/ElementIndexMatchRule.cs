using System.Collections;
using System.ComponentModel;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.MatchRules
{
	/// <summary>
	/// Indicates if an element stands at a particular zero-based index of a collection of elements;
	/// the derived rules name the collection (the elements of the element's form, ...).
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public abstract class ElementIndexMatchRule : MatchRule
	{
		private int mIndex = -1;

		/// <summary>
		/// The zero-based index of the element in its collection.
		/// </summary>
		[Description("The zero-based index of the element in its collection.")]
		public int Index
		{
			get { return mIndex; }
			set { mIndex = value; }
		}

		/// <summary>
		/// Called by <see cref="IsMatch"/> to obtain the collection from which an element should be selected.
		/// </summary>
		/// <param name="control">The adapter proxy associated with the element being considered for matching.</param>
		/// <param name="target">The candidate element for matching.</param>
		/// <returns>The collection, or null if it could not be determined.</returns>
		protected abstract ICollection GetCollection(IControl control, ITarget target);

		/// <summary>
		/// Takes the index the target has in its collection.
		/// </summary>
		public override void Initialize(IControl control, ITarget target)
		{
			mIndex = IndexOf(GetCollection(control, target), target);
		}

		/// <summary>
		/// Matches when the target stands at <see cref="Index"/> of its collection.
		/// </summary>
		public override bool IsMatch(ITarget target)
		{
			int targetIndex = IndexOf(GetCollection(Control, target), target);
			bool isMatch = targetIndex >= 0 && targetIndex == mIndex;
			if (!isMatch)
			{
				Diagnostic.TraceInfo(TraceCategory.MATCHING, Control != null ? Control.Adapter : null, Control,
					string.Format("{0} failed - Index: {1}, Target Index: {2}", GetType().Name, mIndex, targetIndex));
			}
			return isMatch;
		}

		// The position of the target in the collection, or -1.
		private static int IndexOf(ICollection collection, ITarget target)
		{
			if (collection == null || target == null)
			{
				return -1;
			}
			int index = 0;
			foreach (object item in collection)
			{
				if (object.Equals(item, target))
				{
					return index;
				}
				index++;
			}
			return -1;
		}
	}
}
