#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Torrovio.Core.UI.Controls;

using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Studio.UI.Controls
{
    /// <summary>
    /// The studio's property grid: tells when one of its properties was edited (<see cref="PropertyEdited"/>), leaves out
    /// the Name property of the item types in <see cref="ExcludedNamePropertyTypes"/> and puts properties of no category
    /// in the default group.
    /// </summary>
    public class TelerikPropertyGrid : RadPropertyGrid, ITelerikPropertyGrid
    {
        private const string NAME_PROPERTY = "Name";

        public TelerikPropertyGrid()
        {
            ItemChanged += OnPropertyGridItemChanged;
            AddHandler(Binding.SourceUpdatedEvent, new EventHandler<DataTransferEventArgs>(OnSourceUpdated));
        }

        /// <summary>
        /// Raised when the value of one of the properties was edited.
        /// </summary>
        public event EventHandler<PropertyGridEditedEventArgs> PropertyEdited;

        /// <summary>
        /// Whether a group's header shows how many properties it holds.
        /// </summary>
        public bool DisplayGroupCount { get; set; }

        /// <summary>
        /// Whether the fields keep their state (their expansion) in their definitions.
        /// </summary>
        public bool IsContentPreserved { get; set; }

        /// <summary>
        /// Whether every property is shown read-only, as text.
        /// </summary>
        public bool AllowReadOnlyDefinition { get; set; }

        /// <summary>
        /// Whether the editors report the item's data errors.
        /// </summary>
        public bool SupportsDataErrors { get; set; }

        /// <summary>
        /// Whether the grid scrolls; turned off while an editor drops down.
        /// </summary>
        public bool Scrollable
        {
            get => ScrollViewer.GetVerticalScrollBarVisibility(this) != ScrollBarVisibility.Disabled;
            set => ScrollViewer.SetVerticalScrollBarVisibility(this, value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled);
        }

        /// <summary>
        /// Item types whose Name property is not shown.
        /// </summary>
        public Collection<Type> ExcludedNamePropertyTypes { get; } = new Collection<Type>();

        public virtual void OnAfterReload()
        {
        }

        public void NotifyPropertyEdited(PropertyGridField field)
        {
            if (field?.DataContext is PropertyDefinition definition && definition.PropertyDescriptor != null)
            {
                PropertyEdited?.Invoke(this, new PropertyGridEditedEventArgs(definition));
            }
        }

        protected virtual void OnPropertyGridItemChanged(object sender, PropertyGridItemChangedEventArgs eventArgs)
        {
        }

        protected virtual void OnEditorValueChanged(object sender, DataTransferEventArgs e)
        {
            NotifyPropertyEdited(sender as PropertyGridField);
        }

        /// <summary>
        /// The properties of the item, less its Name when the item is of one of the <see cref="ExcludedNamePropertyTypes"/>.
        /// </summary>
        protected IEnumerable<PropertyDescriptor> GetFilteredProperties(object item)
        {
            bool excludeName = ExcludedNamePropertyTypes.Any(type => type.IsInstanceOfType(item));
            return TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>()
                .Where(property => !(excludeName && property.Name == NAME_PROPERTY));
        }

        /// <summary>
        /// Puts a definition of no group in the default category.
        /// </summary>
        protected void SetDefaultGroup(PropertyDefinition definition)
        {
            if (string.IsNullOrEmpty(definition.GroupName))
            {
                definition.GroupName = CategoryAttribute.Default.Category;
            }
        }

        private void OnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            var field = e.TargetObject as PropertyGridField ?? e.TargetObject?.ParentOfType<PropertyGridField>();
            if (field != null)
            {
                OnEditorValueChanged(field, e);
            }
        }
    }
}
