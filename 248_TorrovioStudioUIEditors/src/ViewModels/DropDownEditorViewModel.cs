using System;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// Combo editor ViewModel
    /// </summary>
    /// <remarks>
    /// Used to list the items in powerform property parameters. The source list is used from the class' TypeConverter.
    /// </remarks>
    public class DropDownEditorViewModel : BaseEditorViewModel
    {
        ///<inheritdoc cref="BaseEditorViewModel.Value"/>
        public override object Value
        {
            get
            {
                // When the converter offers no standard values, the view shows a text box instead
                // of the combo, so the value is handed out as a string for it to edit.
                if (Converter != null && !Converter.GetStandardValuesSupported(PropertyDefinition))
                {
                    return Converter.ConvertToString(PropertyDefinition, base.Value);
                }

                return base.Value;
            }
            set
            {
                base.Value = value;
                IsEditorDirty = true;
            }
        }

        /// <summary>
        /// Gets the visibility of the standard values combo
        /// </summary>
        public System.Windows.Visibility StandardValuesVisibility
        {
            get
            {
                // A missing converter still counts as visible, so the combo shows with no items
                // rather than the text box.
                if (Converter == null || Converter.GetStandardValuesSupported(PropertyDefinition))
                {
                    return System.Windows.Visibility.Visible;
                }

                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Gets the standard values of the class
        /// </summary>
        public TypeConverter.StandardValuesCollection Items => Converter?.GetStandardValues(PropertyDefinition);

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public DropDownEditorViewModel() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownEditorViewModel"/>
        /// </summary>
        public DropDownEditorViewModel(ICommandFactory commandFactory) : base(commandFactory)
        {
        }

        [ExcludeFromCodeCoverage]
        public override void Refresh()
        {
            // Both are computed on every read, so bindings only pick up a new converter or
            // definition when told here, before the base refresh.
            RaisePropertyChanged(nameof(StandardValuesVisibility));
            RaisePropertyChanged(nameof(Items));
            base.Refresh();
        }
    }
}
