/*
 * Chooses property grid templates: a property whose type carries UIVisualizerAttribute and passes
 * HasValidEditor gets the preview-button template from ResourceCache; all other items use the base
 * selector.
 */
using Torrovio.Studio.UI.TemplateSelector;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Torrovio.Studio.UI.Utils;
using Torrovio.Core.Shared;

namespace Torrovio.Design.TemplateSelectors
{
	/// <summary>
	/// Defines custom mapping for decoding different data templates for fields in condition dialog.
	/// </summary>
	/// <seealso cref="FieldTemplateSelector" />
	[ExcludeFromCodeCoverage]
	public class TestFieldTemplateSelector : FieldTemplateSelector
	{
		/// <summary>
		/// Resource key looked up through ResourceCache for properties that have a visualizer
		/// editor.
		/// </summary>
		private const string EDITOR_TEMPLATE = "PreviewButtonDataTemplate";

		/// <inheritdoc cref="FieldTemplateSelector.SelectTemplate" />
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (!(item is PropertyDefinition def))
			{
				// Unlike the condition selector, unknown item types fall back instead of throwing.
				return base.SelectTemplate(item, container);
			}

			var pd = def.PropertyDescriptor;
			// IsDefined with inherit set to true also finds the attribute on a base class of the
			// property type.
			if (pd?.PropertyType != null && pd.PropertyType.IsDefined(typeof(UIVisualizerAttribute), true))
			{
				// Both the attribute and HasValidEditor must hold; otherwise the base template is
				// used.
				if (HasValidEditor(pd))
				{
					return ResourceCache.GetResource(EDITOR_TEMPLATE) as DataTemplate;
				}
			}

            return base.SelectTemplate(item, container);
		}
	}
}
