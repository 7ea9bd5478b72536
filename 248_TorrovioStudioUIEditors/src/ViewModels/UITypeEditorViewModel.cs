using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Editors.Services;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.ViewModels;

namespace Torrovio.Studio.UI.Editors.ViewModels
{
    /// <summary>
    /// UI type editor ViewModel
    /// </summary>
    /// <remarks>
    /// This editor displays a preview image of the underlying color value.
    /// </remarks>
    public class UITypeEditorViewModel : BaseEditorViewModel, Services.IUIEditorViewService
    {
        /// <summary>
        /// Gets the image of the preview of the underlying color value (or null if not applied)
        /// </summary>
        public Brush PreviewImage
        {
            get { return mPreviewImage; }
            set
            {
                mPreviewImage = value;
                RaisePropertyChanged(nameof(PreviewImage));
            }
        }

        /// <summary>
        /// Gets the Visibility of the image editor drop control 
        /// </summary>
        /// <remarks>
        /// <para>
        /// By default the drop control is collapsed. Shows when the <see cref="IUIEditorService.GetEditStyle"/> is not set to modal.
        /// </para>
        /// </remarks>
        public Visibility DropVisibility
        {
            get { return mDropVisibility; }
            set
            {
                mDropVisibility = value;
                RaisePropertyChanged(nameof(DropVisibility));
            }
        }

        /// <summary>
        /// Gets the Visibility of the image editor browse control (a modal dialog)
        /// </summary>
        /// <remarks>
        /// By default the browse control is collapsed. Shows when the <see cref="IUIEditorService.GetEditStyle"/> is set to modal.
        /// </remarks>
        public Visibility BrowseVisibility
        {
            get { return mBrowseVisibility; }
            set
            {
                mBrowseVisibility = value;
                RaisePropertyChanged(nameof(BrowseVisibility));
            }
        }

        /// <summary>
        /// Gets the Visibility of the editor preview image.
        /// </summary>
        /// <remarks>
        /// By default the preview image is collapsed. Shows when a color is applied.
        /// </remarks>
        public Visibility PreviewVisibility
        {
            get { return mPreviewVisibility; }
            set
            {
                mPreviewVisibility = value;
                RaisePropertyChanged(nameof(PreviewVisibility));
            }
        }

        ///<inheritdoc cref="BaseEditorViewModel.Value"/>
        /// <remarks>
        /// We set the underlying value via the <see cref="IUIEditorService"/>. So is this the only setter for the editor value.
        /// </remarks>
        public override object Value
        {
            // Reads always go through the editor service's short text; with no service the editor
            // shows null.
            get { return EditorService?.GetValueAsShortText(base.Value); }
            // All writes go to SetValue, which passes them as text to the editor service;
            // base.Value is never set here.
            set { SetValue(value); }
        }

        /// <summary>
        /// Returns the command which opens the editor UI
        /// </summary>
        public ICommand DropDownCommand { get; }

        /// <summary>
        /// Gets or sets the editor service to use for color conversions.
        /// </summary>
        protected internal IUIEditorService EditorService { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UITypeEditorViewModel"/>
        /// </summary>
        [ExcludeFromCodeCoverage]
        public UITypeEditorViewModel() : base(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UITypeEditorViewModel"/>
        /// </summary>
        /// <param name="commandFactory">
        /// Defines a dependency on <see cref="ICommandFactory"/>
        /// </param>
        /// <param name="editorService">
        /// Defines a dependency on <see cref="IUIEditorService"/>
        /// </param>
        /// <param name="messageService">
        /// Defines a dependency on <see cref="IMessageService"/>
        /// </param>
        public UITypeEditorViewModel(ICommandFactory commandFactory, IUIEditorService editorService, IMessageService messageService) : base(commandFactory)
        {
            mMessageService = messageService;
            EditorService = editorService;
            DropDownCommand = commandFactory.CreateCommand(DropDownExecute, null);
        }

        public override void Initialize()
        {
            base.Initialize();
            // Subscribed before the service is initialized, so value changes raised during
            // Initialize are not missed.
            EditorService.ValueChanged += OnValueChanged;
            // Null from PreFilterProperty means no substitute applies and the original descriptor
            // is used.
            PropertyDescriptor prefilterProperty = PreFilterProperty(Instance.GetType(), PropertyDescriptor) ?? PropertyDescriptor;
            EditorService.Initialize(this, prefilterProperty, Instance);
            // Only the modal style shows the browse button; every other style shows the drop
            // arrow.
            if (EditorService.GetEditStyle() == UITypeEditorEditStyle.Modal)
            {
                DropVisibility = Visibility.Collapsed;
                BrowseVisibility = Visibility.Visible;
            }
            else
            {
                DropVisibility = Visibility.Visible;
                BrowseVisibility = Visibility.Collapsed;
            }

            // Read-only state comes from the service and overrides whatever base initialization
            // set.
            IsReadOnly = EditorService.IsReadOnly;
            SetPreviewImage(EditorService.GetPreviewImage());
        }

        // The DropDown command is executed from the view,
        // and informs the EditorService to display the proper UI.
        // For instance, the DefaultColorEditorService displays a ColorPicker via a popup 
        //
        // Since the popup may be VERY LARGE, we can suspend the scrolling of the properties
        // grid from there.
        protected internal void DropDownExecute(object obj)
        {
            // Scrolling is suspended only for the drop-down style; the finally resumes it even if
            // showing the editor throws.
            if (EditorService.GetEditStyle() == UITypeEditorEditStyle.DropDown)
            {
                ICustomPropertyDefinition generic = PropertyDefinition as ICustomPropertyDefinition;
                generic?.SuspendPropertyGridScrolling();
                try
                {
                    base.NotifyDropDown();
                    EditorService.DropEditor(this);
                }
                finally
                {
                    generic?.ResumePropertyGridScrolling();
                }
            }
            else
            {
                EditorService.DropEditor(this);
            }
        }

        protected internal void SetValue(object obj)
        {
            // Null is ignored, so the underlying value is left unchanged.
            if (EditorService == null || obj == null)
            {
                return;
            }

            try
            {
                // Every value goes as its ToString text; the service does the parsing.
                EditorService.SetStringValue(obj.ToString());
            }
            catch (Exception exception)
            {
                mMessageService.ShowError(ShellLoggerConsts.TYPE_EDITOR, exception, "Property value is not valid");
                // Raising Value makes the text box re-read the service's current value, so the
                // rejected text is replaced.
                RaisePropertyChanged(nameof(Value));
            }
        }

        protected internal void OnValueChanged(Brush brush)
        {
            // Fired by the service after its value changes; the brush becomes the new preview, and
            // null hides it.
            RaisePropertyChanged(nameof(Value));
            IsEditorDirty = true;
            SetPreviewImage(brush);
        }

        /// <summary>
        /// Returns a descriptor to use in place of the original, or null when the original should
        /// be used.
        /// </summary>
        protected internal PropertyDescriptor PreFilterProperty(Type selectedComponentType, PropertyDescriptor propertyDescriptor)
        {
            DesignerAttribute designerAttribute = TypeDescriptor.GetAttributes(selectedComponentType).FindFirst<DesignerAttribute>();
            if (designerAttribute == null)
            {
                return null;
            }

            // With throwOnError false, an unresolvable designer type name yields null instead of
            // an exception.
            Type designerType = Type.GetType(designerAttribute.DesignerTypeName, throwOnError: false);
            if (designerType == null)
            {
                return null;
            }

            // Only a non-public instance property of the same name on the designer type is
            // considered.
            Type targetType = designerType.GetProperty(propertyDescriptor.Name, BindingFlags.Instance | BindingFlags.NonPublic)?.PropertyType;
            if (targetType == null)
            {
                return null;
            }

            // If the designer's property type already accepts the original type, no substitute is
            // needed.
            if (targetType.IsAssignableFrom(propertyDescriptor.PropertyType))
            {
                return null;
            }

            // The original attributes are copied so the substitute keeps the same metadata.
            Attribute[] attributes = new Attribute[propertyDescriptor.Attributes.Count];
            propertyDescriptor.Attributes.CopyTo(attributes, 0);
            // Example: a property of type A whose designer declares a non-public property of the
            // same name typed B gets a descriptor on the designer type typed B.
            return TypeDescriptor.CreateProperty(designerType, propertyDescriptor.Name, targetType, attributes);
        }

        /// <inheritdoc/>
        public override void Dispose()
        {
            if (EditorService != null)
            {
                // Unsubscribed before the service is disposed, so it holds no handler back into
                // this view model.
                EditorService.ValueChanged -= OnValueChanged;
                (EditorService as IDisposable)?.Dispose();
                EditorService = null;
            }

            mPreviewImage = null;
            base.Dispose();
        }

        public override void Refresh()
        {
            base.Refresh();
            // The service is refreshed first, so Value and the preview read its new state.
            EditorService.Refresh();
            RaisePropertyChanged(nameof(Value));
            SetPreviewImage(EditorService.GetPreviewImage());
        }

        private void SetPreviewImage(Brush brush)
        {
            if (brush == null)
            {
                PreviewImage = null;
                PreviewVisibility = Visibility.Collapsed;
            }
            else
            {
                PreviewVisibility = Visibility.Visible;
                PreviewImage = brush;
            }
        }

        /// <summary>
        /// Explicit implementation lets the editor service read the view's position and size
        /// through the interface.
        /// </summary>
        Point IUIEditorViewService.Location => base.Location;
        double IUIEditorViewService.Height => base.Height;
        double IUIEditorViewService.Width => base.Width;

        private readonly IMessageService mMessageService;
        private Brush mPreviewImage;
        private Visibility mDropVisibility = Visibility.Collapsed;
        private Visibility mBrowseVisibility = Visibility.Collapsed;
        private Visibility mPreviewVisibility = Visibility.Collapsed;

        private const string DEFAULT_PROPERTY = "IsDefault";
    }
}
