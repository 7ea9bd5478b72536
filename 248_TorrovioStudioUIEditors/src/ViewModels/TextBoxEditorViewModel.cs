using System;
using System.Diagnostics.CodeAnalysis;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// Text editor ViewModel
    /// </summary>
    public class TextBoxEditorViewModel : BaseEditorViewModel
    {
        ///<inheritdoc cref="BaseEditorViewModel.Value"/>
        public override object Value
        {
            get
            {
                // Passing the property definition as context lets converters that depend on it
                // format the value.
                if (Converter != null && Converter.CanConvertTo(typeof(string)))
                {
                    return Converter.ConvertToString(PropertyDefinition, base.Value);
                }

                return base.Value;
            }
            set
            {
                // Values the converter cannot parse skip conversion and are stored as given.
                if (Converter != null && Converter.IsValid(value))
                {
                    value = Converter.ConvertFrom(value);
                }

                base.Value = value;
                // Set on every assignment, even when the value did not change.
                IsEditorDirty = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public TextBoxEditorViewModel() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextBoxEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        public TextBoxEditorViewModel(ICommandFactory commandFactory) : base(commandFactory)
        {
        }
    }
}
