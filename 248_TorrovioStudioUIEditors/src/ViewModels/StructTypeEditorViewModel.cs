using System;
using System.Diagnostics.CodeAnalysis;

using Telerik.Windows.Controls.Data.PropertyGrid;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// Struct editor ViewModel
    /// </summary>
    /// <remarks>
    /// Used for single or collections of value types (dates, ints etc.).
    /// </remarks>
    public class StructTypeEditorViewModel : BaseEditorViewModel
    {
        ///<inheritdoc cref="BaseEditorViewModel.Value"/>
        /// <remarks>
        /// When we change the value, we set the whole instance in the parent property (see setter code).
        /// </remarks>
        public override object Value
        {
            get
            {
                // Unlike the text editor, this converts without the property definition as
                // context.
                if (Converter != null && Converter.CanConvertTo(typeof(string)))
                {
                    return Converter.ConvertToString(base.Value);
                }

                return base.Value;
            }
            set
            {
                // Only values the converter accepts are converted; anything else is written as
                // given.
                if (Converter != null && Converter.IsValid(value))
                {
                    value = Converter.ConvertFrom(value);
                }

                // Order matters: the member is written into the boxed instance first, then the
                // whole instance goes back to the parent, since the parent holds its own copy of
                // the struct.
                object instance = Instance;
                PropertyDescriptor.SetValue(instance, value);

                // Without a parent descriptor there is nothing to write back to, and only the
                // instance changes.
                ParentPropertyDefinition?.PropertyDescriptor?.SetValue(ParentInstance, instance);

                IsEditorDirty = true;
                // Raised here because base.Value is never set in this setter.
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Gets the ParentPropertyDefinition, by using PropertyDefinition's ParentProperty.
        /// </summary>
        protected internal virtual PropertyDefinition ParentPropertyDefinition => PropertyDefinition.ParentProperty;

        /// <summary>
        /// Gets the parent editor's instance. Used along the ParentPropertyDefinition to set up the value of the struct object. 
        /// </summary>
        protected internal virtual object ParentInstance => ParentPropertyDefinition.Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="StructTypeEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public StructTypeEditorViewModel() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StructTypeEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        public StructTypeEditorViewModel(ICommandFactory commandFactory) : base(commandFactory)
        {
        }
    }
}
