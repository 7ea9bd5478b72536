/*
 * Re-reads property grid editors from their bound data after a change, either for one field or for
 * a whole RadPropertyGrid. A single-field refresh first updates the field itself. If its property
 * carries a RefreshProperties attribute, it then updates every other field, followed by its nested
 * fields and its parent field, and finally notifies the grid through
 * ITelerikPropertyGrid.OnAfterReload. Each field is refreshed in one of two ways: through an
 * IUITypeEditorUIService behind an EditorViewControl, or by pushing binding values back into a
 * TextBox, DatePicker, CheckBox or Selector. Fields with validation errors are skipped by default,
 * so their error display is left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Services;
using Torrovio.Studio.UI.Services;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Core.UI.Extensions
{
    public static class PropertyGridExtensions
    {
        /// <summary>
        /// Refreshes PropertyGridField instance content.
        /// </summary>
        /// <param name="field">PropertyGridField instance.</param>
        public static void Refresh(this PropertyGridField field)
        {
            // A field not yet attached to a grid is ignored; the peer refresh later dereferences
            // ParentPropertyGrid, so this guard must stay first.
            if (field?.ParentPropertyGrid == null)
            {
                return;
            }

            // The field itself is refreshed with ignoreErrors false, so a field currently showing
            // a validation error keeps its content.
            RefreshPropertyGridField(field);

            // Reads the RefreshProperties attribute from the property's descriptor; any null link
            // in the chain leaves it null and skips the peer refresh.
            var refreshPropertiesAttribute = (field.DataContext as PropertyDefinition)?
                .PropertyDescriptor?.Attributes
                .OfType<System.ComponentModel.RefreshPropertiesAttribute>()
                .FirstOrDefault();

            // Only a value other than None widens the refresh to the other fields; without the
            // attribute the refresh covers this field, its children and its parent.
            if (refreshPropertiesAttribute != null && refreshPropertiesAttribute.RefreshProperties != System.ComponentModel.RefreshProperties.None)
            {
                RefreshPeerFields(field);
            }

            RefreshNestedProperties(field);

            // The enclosing field, if any, is refreshed as well, so a parent that displays a
            // composite value shows the edited child; a null parent returns at once.
            RefreshPropertyGridField(field.ParentOfType<PropertyGridField>());

            // OnAfterReload runs last, after every affected field has been refreshed.
            if (field.ParentPropertyGrid is ITelerikPropertyGrid telerikPropertyGrid)
            {
                telerikPropertyGrid.OnAfterReload();
            }
        }

        /// <summary>
        /// Refreshes RadPropertyGridField content.
        /// </summary>
        /// <param name="radPropertyGrid">RadPropertyGrid instance</param>
        public static void Refresh(this RadPropertyGrid radPropertyGrid)
        {
            if (radPropertyGrid == null)
            {
                return;
            }

            // ChildrenOfType searches the grid's descendants, so nested fields are included; null
            // as the excluded field means no field is skipped.
            var fields = radPropertyGrid.ChildrenOfType<PropertyGridField>();
            RefreshFields(null, fields);

            if (radPropertyGrid is ITelerikPropertyGrid propertyGrid)
            {
                propertyGrid.OnAfterReload();
            }
        }

        /// <summary>
        /// Gets the BindingExpression for any property using for binding (SelectedIndex, SelectedValue, SelectedItem) on Selector.
        /// </summary>
        /// <param name="selector">Selector</param>
        /// <returns>BindingExpression</returns>
        public static BindingExpression GetBindingExpression(this Selector selector)
        {
            // Returns the first binding found in the order SelectedValue, SelectedItem,
            // SelectedIndex. For a ComboBox bound on both SelectedValue and SelectedItem, only the
            // SelectedValue binding is returned; the result is null if none of the three is bound.
            return selector.GetBindingExpression(Selector.SelectedValueProperty)
                   ?? selector.GetBindingExpression(Selector.SelectedItemProperty)
                   ?? selector.GetBindingExpression(Selector.SelectedIndexProperty);
        }

        /// <summary>
        /// Refreshes the given PropertyGridField controls.
        /// In case of user typing in the control UI (TextBox, DatePicker) the value will be stored before refreshing.
        /// Value stored by the PropertyGridField.BeginEdit() method.
        /// In case of some errors like validation error on the field, ToolTip might be intederred by the refreshing.
        /// This extension method executed automaticly when any of the PropertyDefinition.IsEnabled, PropertyDefintion.IsVisible, etc properties are refreshing (using OnPropertyChange).
        /// In case it should not be executed the extension method PropertyGridExtensions.RefreshPropertyGridField() could be used.
        /// </summary>
        /// <param name="propertyGridField">PropertyGridField instance</param>
        /// <param name="ignoreErrors">"False" means not to refresh the field because it contains an error.<br/>"True" means to refresh the field even if it contains an error.</param>
        /// <example>
        /// OnClickExecuteMethod:
        /// <code>
        /// var propertyGridField = ((PropertyDefinition)propertyGrid.SelectedProperty).PropertyGridField;
        /// </code>
        /// - to refresh the property regardless if the property has errors
        /// <code>
        /// propertyGridField?.RefreshPropertyGridField(true);
        /// </code>
        ///
        /// - to refresh the property only if the property doesn't contain any error (and do nothing if it contains, prevents redrawing field with error tooltip)
        /// <code>
        /// propertyGridField?.RefreshPropertyGridField();
        /// </code>
        /// </example>
        public static void RefreshPropertyGridField(this PropertyGridField propertyGridField, bool ignoreErrors = false)
        {
            if (propertyGridField == null)
            {
                return;
            }

            // HasError also inspects logical descendants, so an error on any inner control blocks
            // the refresh of the whole field.
            if (!ignoreErrors && propertyGridField.HasError())
            {
                return;
            }

            // An EditorViewControl is refreshed only through an IUITypeEditorUIService data
            // context; with any other data context nothing is updated, because the binding path
            // below sits in the else branch.
            if (propertyGridField.Content is EditorViewControl editorViewControl)
            {
                if (editorViewControl.DataContext is IUITypeEditorUIService service)
                {
                    service.Refresh();
                    return;
                }
            }
            else
            {
                // Any other editor content is refreshed by re-reading its binding source.
                UpdateBindingExpression(propertyGridField);
            }
        }

        /// <summary>
        /// Iterate and refreshes the PropertyGridFields.
        /// </summary>
        /// <param name="field">Selected PropertyGridField instance</param>
        /// <param name="propertyGridFields">Enumeration of PropertyGridFields</param>
        private static void RefreshFields(PropertyGridField field, IEnumerable<PropertyGridField> propertyGridFields)
        {
            if (propertyGridFields == null)
            {
                return;
            }

            // The passed field is skipped by matching its PropertyDefinition by reference, so the
            // field that started the refresh is not redrawn a second time.
            foreach (var fieldItem in propertyGridFields)
            {
                var propertyDefinition = fieldItem.DataContext as PropertyDefinition;
                if (field != null && propertyDefinition == field.DataContext)
                {
                    continue;
                }

                // Visibility is recomputed before deciding whether to refresh, so a property that
                // has just become non-browsable is skipped in this same pass.
                UpdateVisibility(propertyDefinition);

                // Definitions that do not implement ICustomPropertyDefinition compare null with
                // Collapsed, which is false, so they are always refreshed; only custom definitions
                // that are collapsed are skipped.
                if (!((propertyDefinition as ICustomPropertyDefinition)?.CustomVisibility == Visibility.Collapsed))
                {
                    fieldItem.RefreshPropertyGridField();
                }
            }
        }

        /// <summary>
        /// Updates the value of the custom visibility from the Browsable attribute.
        /// </summary>
        /// <param name="propertyDefinition">Property instance</param>
        private static void UpdateVisibility(PropertyDefinition propertyDefinition)
        {
            // Without a Browsable attribute the existing CustomVisibility is kept;
            // Browsable(false) collapses the field and Browsable(true) shows it.
            var browsableAttribute = propertyDefinition?.PropertyDescriptor?.Attributes.OfType<System.ComponentModel.BrowsableAttribute>().FirstOrDefault();
            if (browsableAttribute == null)
            {
                return;
            }

            if (propertyDefinition is ICustomPropertyDefinition customPropertyDefinition)
            {
                customPropertyDefinition.CustomVisibility = browsableAttribute.Browsable ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Refreshes child PropertyGridFields.
        /// </summary>
        /// <param name="field">PropertyGridField instance.</param>
        private static void RefreshNestedProperties(PropertyGridField field)
        {
            var propertyDefinition = field?.DataContext as PropertyDefinition;
            // Comparing with true treats a null definition as having no nested properties.
            if (propertyDefinition?.HasNestedProperties == true)
            {
                RefreshFields(field, field.ChildrenOfType<PropertyGridField>());
            }
        }

        /// <summary>
        /// Refreshes all peer PropertyGridFields.
        /// </summary>
        /// <param name="field">PropertyGridField instance.</param>
        private static void RefreshPeerFields(PropertyGridField field)
        {
            // Sibling fields under the same parent field are refreshed first, then every field in
            // the grid; both passes skip the field that started the refresh.
            var parent = field.ParentOfType<PropertyGridField>();
            if (parent != null)
            {
                RefreshFields(field, parent.ChildrenOfType<PropertyGridField>());
            }

            RefreshFields(field, field.ParentPropertyGrid.ChildrenOfType<PropertyGridField>());
        }

        /// <summary>
        /// Finds binding expression for the given property grid's editor content.
        /// If binding expression exists than the binding target is explicitly updated.
        /// </summary>
        /// <param name="propertyGridField">PropertyGridField instance</param>
        private static void UpdateBindingExpression(PropertyGridField propertyGridField)
        {

            if (propertyGridField == null)
            {
                return;
            }

            BindingExpression bindingExpression = null;

            // Picks the dependency property that holds the edited value for each supported editor
            // type; any other content leaves the expression null, so nothing is updated.
            switch (propertyGridField.Content)
            {
                case TextBox textBox:
                    bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                    break;
                case DatePicker datePicker:
                    bindingExpression = datePicker.GetBindingExpression(DatePicker.SelectedDateProperty);
                    break;
                case CheckBox checkBox:
                    bindingExpression = checkBox.GetBindingExpression(ToggleButton.IsCheckedProperty);
                    break;
                case Selector selector:
                    bindingExpression = selector.GetBindingExpression();
                    break;
            }

            // UpdateTarget overwrites the value the control displays with the current value of the
            // binding source.
            bindingExpression?.UpdateTarget();
        }

        /// <summary>
        /// Determines whether the specified DependencyObject has an error.
        /// </summary>
        /// <param name="obj">DependencyObject object.</param>
        /// <returns>
        /// <c>true</c> if contains error; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasError(this DependencyObject obj)
        {
            var isError = Validation.GetHasError(obj);
            // True when this object or any logical descendant reports a validation error; if the
            // object itself has an error, its children are not inspected. Children that are not
            // DependencyObjects, such as strings, are ignored.
            return !isError && LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().Any(p => p.HasError()) ? true : isError;
        }
    }
}
