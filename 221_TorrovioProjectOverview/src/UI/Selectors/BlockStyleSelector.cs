using System.Windows;
using System.Windows.Controls;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.UI.Selectors
{
	/// <summary>
	/// Provides a item container based <see cref="System.Windows.Style"/> selector.
	/// </summary>
	public class BlockStyleSelector : StyleSelector
	{
		#region Properties

		/// <summary>
		/// Gets or sets the style to be applied on container when the object if of type <see cref="OverviewBlock"/>.
		/// </summary>
		public Style OverviewBlockStyle { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// This method will be called when a object is added to the collection.
		/// </summary>
		/// <param name="item">The container object.</param>
		/// <param name="container">The container's dependency object.</param>
		/// <returns>The applied <see cref="System.Windows.Style"/>.</returns>
		public override Style SelectStyle(object item,
		                                  DependencyObject container)
		{
			// OverviewBlock items get OverviewBlockStyle even when it is unset. Other items fall
			// back to the base selector, which returns null and leaves the container's default
			// style.
			if (item is OverviewBlock)
			{
				return OverviewBlockStyle;
			}

			return base.SelectStyle(item, container);
		}

		#endregion Methods
	}
}
