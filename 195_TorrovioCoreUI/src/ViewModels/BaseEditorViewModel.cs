using System;
using System.ComponentModel;
using System.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Telerik.Windows.Controls.Data.PropertyGrid;

namespace Torrovio.Core.UI.ViewModels
{
    /// <summary>
    /// Base of the view models of the property grid's editors: reads and writes the value of the property that
    /// <see cref="PropertyDefinition"/> shows, on its instance, and keeps the editor view's place and size.
    /// </summary>
    public abstract class BaseEditorViewModel : BindableBase, IDisposable
    {
        private bool mIsEditorDirty;
        private bool mIsReadOnly;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseEditorViewModel"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory (null for the designer's instances).</param>
        protected BaseEditorViewModel(ICommandFactory commandFactory)
        {
            CommandFactory = commandFactory;
        }

        /// <summary>
        /// Raised by <see cref="NotifyDropDown"/>, before the editor drops its UI down.
        /// </summary>
        public event EventHandler DropDown;

        protected ICommandFactory CommandFactory { get; }

        /// <summary>
        /// The grid's definition of the edited property.
        /// </summary>
        public PropertyDefinition PropertyDefinition { get; set; }

        /// <summary>
        /// The object whose property is edited.
        /// </summary>
        public object Instance => PropertyDefinition?.Instance;

        public PropertyDescriptor PropertyDescriptor => PropertyDefinition?.PropertyDescriptor;

        public TypeConverter Converter => PropertyDescriptor?.Converter;

        /// <summary>
        /// The property's value on <see cref="Instance"/>; null while there is no instance.
        /// </summary>
        public virtual object Value
        {
            get => Instance == null || PropertyDescriptor == null ? null : PropertyDescriptor.GetValue(Instance);
            set
            {
                if (Instance == null || PropertyDescriptor == null)
                {
                    return;
                }

                PropertyDescriptor.SetValue(Instance, value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set when the editor changed the value; the editor view then refreshes its grid field and clears it.
        /// </summary>
        public bool IsEditorDirty
        {
            get => mIsEditorDirty;
            set
            {
                mIsEditorDirty = value;
                RaisePropertyChanged();
            }
        }

        public bool IsReadOnly
        {
            get => mIsReadOnly;
            set => SetProperty(ref mIsReadOnly, value);
        }

        /// <summary>
        /// Where the editor view stands.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// The editor view's height, set by the view when it is loaded.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// The editor view's width, set by the view when it is loaded.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Called once <see cref="PropertyDefinition"/> is set: the editor is read only when the property is.
        /// </summary>
        public virtual void Initialize()
        {
            IsReadOnly = PropertyDefinition?.IsReadOnly == true || PropertyDescriptor?.IsReadOnly == true;
        }

        /// <summary>
        /// Reads the value again.
        /// </summary>
        public virtual void Refresh()
        {
            RaisePropertyChanged(nameof(Value));
        }

        public virtual void Dispose()
        {
            DropDown = null;
            PropertyDefinition = null;
        }

        /// <summary>
        /// Tells the listeners that the editor drops its UI down.
        /// </summary>
        protected void NotifyDropDown()
        {
            DropDown?.Invoke(this, EventArgs.Empty);
        }
    }
}
