/*
 * Chooses property grid templates for the condition dialog: a property whose type is Exception or
 * derives from it gets the ExceptionPickTypeTemplate resource, and every other property gets the
 * base selector's template.
 */
using Torrovio.Studio.UI.Utils;
using Telerik.Windows.Controls.Data.PropertyGrid;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Studio.UI.TemplateSelector;

namespace Torrovio.Design.TemplateSelectors
{
	/// <summary>
	/// Defines custom mapping for decoding different data templates for fields in condition dialog.
	/// </summary>
	/// <seealso cref="FieldTemplateSelector" />
	[ExcludeFromCodeCoverage]
	public class ConditionFieldTemplateSelector : FieldTemplateSelector
	{
		/// <inheritdoc cref="FieldTemplateSelector.SelectTemplate" />
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (!(item is PropertyDefinition def))
			{
				// Items that are not PropertyDefinition throw here rather than falling back to the
				// base selector.
				throw new InvalidCastException("Cannot cast argument 'item' to PropertyDefinition type.");
			}

			var pd = def.PropertyDescriptor;
			if (pd == null)
			{
				return base.SelectTemplate(item, container);
			}

			// IsAssignableFrom also matches derived types, so an ArgumentException property uses
			// the exception template.
			if (typeof(Exception).IsAssignableFrom(pd.PropertyType))
			{
				// The `as` cast yields null if the resource is missing or is not a DataTemplate.
				return ResourceCache.GetResource(@"ExceptionPickTypeTemplate") as DataTemplate;
			}

			return base.SelectTemplate(item, container);
		}
	}
}
