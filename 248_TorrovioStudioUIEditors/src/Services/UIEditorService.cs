/*
 * Hosts one property edit for the shell. Initialize binds a view service, a property descriptor
 * and the edited instance, builds a type descriptor context, picks a UITypeEditor and loads the
 * property's current value. DropEditor then runs that editor while component change notifications
 * are held, and passes its result to SetValue. SetValue writes the descriptor and raises
 * ValueChanged with a preview brush from the image preview service. Display text comes from the
 * descriptor's converter, with a reflection path for a legacy extended converter type resolved
 * once in the constructor. Editor, Converter, TypeDescriptorContext and CurrentValue are shared
 * state that Initialize must set before the other members are used.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms.Design;
using System.Windows.Media;
using Torrovio.Core.Shared;
using Torrovio.Core.UI;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Editors.UI.Editors;
using Torrovio.Studio.UI.Editors.Utils;
using Brush = System.Windows.Media.Brush;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Provides a shell implementation of the <see cref="IUIEditorService"/>.
    /// </summary>
    [Registration(RegistrationType.Transient, typeof (IUIEditorService))]
    public class UIEditorService : IUIEditorService, IDisposable
    {
        #region Members

        /// <summary>
        /// An instance of <see cref="ILogger"/>.
        /// </summary>
        private readonly ILogger mLogger;

        /// <summary>
        /// An instance of <see cref="IImagePreviewService"/>.
        /// </summary>
        private readonly IImagePreviewService mImagePreviewService;

        /// <summary>
        /// An instance of <see cref="IUIEditorProvider"/>.
        /// </summary>
        private IUIEditorProvider mEditorProvider;

        /// <summary>
        /// The <see cref="IServiceProvider"/> used by the editors.
        /// </summary>
        private IServiceProvider mServiceProvider;

        /// <summary>
        /// The <see cref="UIEditorViewService"/> supporting the editor.
        /// </summary>
        private IUIEditorViewService mUIEditorViewService;

        /// <summary>
        /// Design time service used for resolving types.
        /// </summary>
        private ITypeResolutionService mTypeResolutionService;

        /// <summary>
        /// Flag indicating if widnow module initialized;
        /// </summary>
        private bool mInitialized;

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private Type mExtendedTypeConverter;

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private MethodInfo mConvertToShortDisplayString;

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private MethodInfo mConvertToDisplayString;

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private const string LEGACY_EXTENDED_TYPE_CONVERTER_TYPE = "RaltaRix.ComponentModel.ExtendedTypeConverter, RaltaRix";

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private const string LEGACY_CONVERT_TO_SHORT_DISPLAY_STRING = "ConvertToShortDisplayString";

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        private const string LEGACY_CONVERT_TO_DISPLAY_STRING = "ConvertToDisplayString";

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UIEditorService"/> class.
        /// </summary>
        /// <param name="provider">The <see cref="IServiceProvider"/>.</param>
        /// <param name="imagePreviewService">Preview image generation service</param>
        /// <param name="editorProvider">The editor window module used to handle windows dialog based UI editors.  <c>Null</c> if not applicable.</param>
        /// <param name="logger">Service used to log shell messages</param>
        /// <param name="typeResolutionService">Design time service used for resolving types.</param>
        public UIEditorService(IServiceProvider provider, IImagePreviewService imagePreviewService, IUIEditorProvider editorProvider, ILogger logger, ITypeResolutionService typeResolutionService)
        {
            // The constructor only stores dependencies. The edited object, descriptor and editor
            // stay unset until Initialize runs, so CurrentObject returns null before then.
            mLogger = logger;
            mImagePreviewService = imagePreviewService;
            mEditorProvider = editorProvider;
            mServiceProvider = provider;
            mTypeResolutionService = typeResolutionService;

            // This is resolved once per instance. When the legacy converter type cannot be loaded,
            // the three legacy fields stay null and the Legacy helpers report false.
            LegacyInitializeConverter();
        }

        /// <summary>
        /// Gets an <see cref="IUIEditorTypeDescriptorContext"/>.
        /// </summary>
        public IUIEditorTypeDescriptorContext TypeDescriptorContext { get; private set;}

        /// <summary>
        /// Gets the <see cref="PropertyDescriptor"/> associated with the edited object.
        /// </summary>
        public PropertyDescriptor PropertyDescriptor { get; private set; }

        /// <summary>
        /// Gets or sets a <see cref="TypeConverter"/>.
        /// </summary>
        public TypeConverter Converter { get; set; }

        /// <summary>
        /// Gets or sets the design-time <see cref="UITypeEditor"/>.
        /// </summary>
        public UITypeEditor Editor { get; set; }

        /// <summary>
        /// Gets the current edited instance from the <see cref="UIEditorViewService"/>.
        /// </summary>
        public object CurrentObject
        {
            // The instance is read live from the view service rather than cached, so it is null
            // before Initialize and after Dispose.
            get { return mUIEditorViewService?.Instance; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Type"/> of object being edited.
        /// </summary>
        public Type EditedType { get; set; }

        /// <summary>
        /// Gets or sets the current value of the property.
        /// </summary>
        public object CurrentValue { get; set; }

        /// <summary>
        /// Occurs when the the value has been submitted, the color or image preview changes.
        /// </summary>
        public event Action<Brush> ValueChanged;

        /// <summary>
        /// Because the <see cref="UIEditorService"/> has to handle both editing with a standard value editor (converter) or a custom editor
        /// there is some inconsistency in the logic about whether a property is read-only or not after having consulted
        /// <see cref="PropertyDescriptor.IsReadOnly"/>.  <see cref="IsReadOnly"/> allows the caller to look in a 
        /// centralized place to determine if a property is read-only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Checks run in priority order. Array and collection editors always make the
                // property read-only. For any other non-null editor, an EditableAttribute on the
                // property decides alone; otherwise a ReadOnlyEditorAttribute on the editor class
                // or on the property forces read-only. Example: an editor-backed property marked
                // Editable(false) returns true even when the descriptor itself is writable.
                switch (Editor)
                {
                    case ArrayEditor _:
                    case CollectionEditor _:
                        return true;
                    // The guarded discard matches any non-null editor not handled above. A null
                    // Editor passes through the switch to the converter and descriptor checks.
                    case var _ when Editor is not null:
                        EditableAttribute attribute = PropertyDescriptor.Attributes.OfType<EditableAttribute>().FirstOrDefault();
                        if (attribute is not null)
                            return !attribute.AllowEdit;
                        if (Editor.GetType().GetCustomAttributes<ReadOnlyEditorAttribute>().Any() || PropertyDescriptor.Attributes.OfType<ReadOnlyEditorAttribute>().Any())
                            return true;
                        // Reaching break means the attributes did not decide, so the converter and
                        // descriptor checks below apply.
                        break;
                }
                // A converter that cannot parse strings cannot accept typed text, so the property
                // is treated as read-only; only after this does the descriptor's own flag count.
                if (Converter is not null && !Converter.CanConvertFrom(typeof(string)))
                    return true;
                return PropertyDescriptor.IsReadOnly;
            }
        }

        /// <summary>
        /// Initialize the service.
        /// </summary>
        /// <param name="service">The <see cref="IUIEditorViewService"/> associated with the <see cref="UIEditorViewService"/>.</param>
        /// <param name="descriptor">The <see cref="PropertyDescriptor"/>.</param>
        /// <param name="instance">The edited object.</param>
        public void Initialize(IUIEditorViewService service, PropertyDescriptor descriptor, object instance)
        {
            // validate
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            // A missing descriptor or instance leaves the service uninitialized without throwing;
            // only a null view service is treated as a caller error.
            if (descriptor == null)
                return;
            //validate
            if (instance == null)
                return;

            // The order matters. The descriptor and converter must be set before
            // InitializeComponent, which passes PropertyDescriptor into the new context, and that
            // context must exist before InitializeEditor asks the editor for its edit style.
            mUIEditorViewService = service;
            PropertyDescriptor = descriptor;
            Converter = PropertyDescriptor.Converter;

            InitializeComponent(instance);
            InitializeEditor(service);

            // This runs last because it reads the property through CurrentObject, which depends on
            // the view service assigned above.
            LoadCurrentValue();
        }

        /// <summary>
        /// Test Internal for unit testing
        /// Initializes the type descriptor.
        /// </summary>
        /// <param name="instance">An object.</param>
        protected internal void InitializeComponent(object instance)
        {
            IDesignerHost host = null;
            IComponent component = null;

            if (instance is IComponent componentInstance)
            {
                if (componentInstance.Site != null)
                    component = componentInstance;
            }
            if (instance is IMethodDescriptor methodDescriptor)
            {
                if (null != methodDescriptor.Instance?.Site)
                    component = methodDescriptor.Instance;
            }

            if (component != null)
            {
                this.mServiceProvider = component.Site;
                host = this.mServiceProvider.GetService<IDesignerHost>();
            }

            if (host != null)
            {
                // only add the service to the container if it's not defined.
                if (this.mServiceProvider.GetService<IWindowsFormsEditorService>() == null)
                {
                    var windowsFormsEditorService = this.mEditorProvider.GetService<IWindowsFormsEditorService>(true);
                    host.AddService(typeof(IWindowsFormsEditorService), windowsFormsEditorService);
                }

                TypeDescriptorContext = new UIEditorTypeDescriptorContext(component, PropertyDescriptor, this.mServiceProvider);
            }
            else
            {
                TypeDescriptorContext = new UIEditorTypeDescriptorContext(instance, PropertyDescriptor, this.mServiceProvider);
            }
        }

        /// <summary>
        /// Test Internal for unit testing
        /// Initialize the <see cref="Editor"/> property.
        /// </summary>
        protected internal void InitializeEditor(IUIEditorViewService service)
        {
            // requireWindow ends up true in two cases: no EditorAttribute exists and the type is
            // neither an array nor a collection, or the resolved editor reports edit style None.
            // In both cases the standard values editor is installed at the end.
            var requireWindow = false;
            EditedType = PropertyDescriptor.PropertyType;
            // Only the first EditorAttribute is used, and only its base type name, which is
            // resolved to a Type through the type resolution service.
            var editorAttributes = PropertyDescriptor.Attributes.OfType<EditorAttribute>().ToList();

            if (editorAttributes.Any())
            {
                // try to see if there is a design-time editor given.
                ITypeResolutionService typeResolutionService = this.mTypeResolutionService;
                var editorType = typeResolutionService.GetType(editorAttributes.First().EditorBaseTypeName);
                // The descriptor is asked first for an editor of that base type. The editor
                // registered for the property type is the fallback.
                var editor = PropertyDescriptor.GetEditor(editorType) as UITypeEditor ??
                             TypeDescriptor.GetEditor(PropertyDescriptor.PropertyType, typeof(UITypeEditor)) as UITypeEditor;

                // A StandardValuesUIEditor found through attributes is replaced by a new one that
                // is bound to this service and the current view.
                if (editor is StandardValuesUIEditor)
                    editor = new StandardValuesUIEditor(service, this);

                // If both lookups return null, Editor is null, and the edit-style comparison below
                // yields false rather than None, so no standard values editor is installed.
                Editor = editor;

                // sets the flag if the editor provides no edit style.
                requireWindow = Editor?.GetEditStyle(TypeDescriptorContext) == UITypeEditorEditStyle.None;
            }
            else if (PropertyDescriptor.PropertyType.IsArray)
            {
                // Arrays are checked before the IEnumerable test, so they get an ArrayEditor even
                // though arrays also implement IEnumerable.
                Editor = new ArrayEditor(PropertyDescriptor.PropertyType);
            }
            else if (IsCollectionType(PropertyDescriptor.PropertyType))
            {
                // Any non-string IEnumerable type, for example List<int>, gets a CollectionEditor.
                Editor = new CollectionEditor(PropertyDescriptor.PropertyType);
            }
            else
            {
                // nothing special to be done.  just load up the standard values...this is default behavior
                requireWindow = true;
            }

            // This replaces whatever editor was chosen above whenever requireWindow is set.
            if (requireWindow)
                Editor = new StandardValuesUIEditor(service, this);
        }

        /// <summary>
        /// Gets a value indicating whether a standard values collection is available for the property.
        /// </summary>
        /// <returns>
        /// <c>True</c> if a standard values collection is available for the property; otherwise, <c>False</c>.
        /// </returns>
        public bool GetStandardValuesSupported()
        {
            // A null converter means no standard values; otherwise the converter decides using the
            // current context.
            return Converter != null && Converter.GetStandardValuesSupported(TypeDescriptorContext);
        }

        /// <summary>
        /// Gets the string value of the specified object value.
        /// </summary>
        /// <param name="value">the object to convert.</param>
        /// <returns>The string value of the object. Generally, a name that can display to the user.</returns>
        public string GetValueAsText(object value)
        {
            // Null returns empty text without consulting the converter.
            if (value == null)
                return string.Empty;

            try
            {
                // Strings skip conversion and are returned as they are. Other values try the
                // legacy display converter first, then the descriptor's converter.
                if (!(value is string) && Converter != null && Converter.CanConvertTo(typeof(string)))
                {
                    if (LegacyGetValueAsText(value, out string convertedValue))
                        return convertedValue;
                    return Converter.ConvertToString(TypeDescriptorContext, value);
                }
            }
            catch (Exception ex)
            {
                // Conversion failures are logged, and the method falls back to ToString instead of
                // throwing.
                mLogger.LogError<UIEditorService>(ShellLoggerConsts.TYPE_EDITOR, ex, ex.Message);   
            }
            return value is string s ? s : value.ToString();
        }

        /// <summary>
        /// Gets a collection of standard <see cref="object"/> values.
        /// </summary>
        /// <returns>A collection of standard <see cref="object"/> values, if available; otherwise, an empty collection.</returns>
        public object[] GetStandardValues()
        {
            ICollection collection = null;
            // Enums list their declared values directly, so they work even when the converter
            // offers no standard values. Example: an enum with three members yields a three-entry
            // array. Other types use the converter's standard values.
            if (EditedType.IsEnum)
                collection = Enum.GetValues(EditedType);
            else if (Converter.GetStandardValuesSupported(TypeDescriptorContext))
                collection = Converter.GetStandardValues(TypeDescriptorContext);
            // When no collection is found, an empty array is returned, never null.
            if (collection == null)
                return new object[0];
            object[] objArray = new object[collection.Count];
            collection.CopyTo(objArray, 0);
            return objArray;
        }

        /// <summary>
        /// Displays the <see cref="UIEditorViewService"/> for the service.
        /// </summary>
        /// <param name="service">An instance of <see cref="IUIEditorViewService"/>.</param>
        public void DropEditor(IUIEditorViewService service)
        {
            // Without an editor there is nothing to show, so the call does nothing.
            if (this.Editor == null)
                return;

            // The style is read before editing because the null-result rule below depends on it.
            var style = this.Editor.GetEditStyle(TypeDescriptorContext);

            try
            {
                // initialize the editor module once.
                if (!this.mInitialized)
                {
                    // The editor provider is initialized only on the first drop for this instance,
                    // using the service provider and view current at that time.
                    this.mEditorProvider?.Initialize(this.mServiceProvider, service);
                    this.mInitialized = true;
                }

                // Change notifications are held while the editor runs, so changes reported through
                // the context during the edit only mark it Modified. The finally block resumes
                // them and raises a single ComponentChanged if anything was marked.
                TypeDescriptorContext.SuspendComponentChanges();
                try
                {
                    // The editor receives the editor provider as its service provider and the last
                    // loaded CurrentValue as its starting value.
                    var result = Editor.EditValue(TypeDescriptorContext, (IServiceProvider) this.mEditorProvider, CurrentValue);
                    // With no edited object there is nothing to write to, so the result is
                    // dropped.
                    if (CurrentObject == null)
                        return;

                    // A property carrying AlwaysShowDropDownEditorAttribute lets a null modal
                    // result through to SetValue.
                    if (style == UITypeEditorEditStyle.Modal && result == null &&
                        !TypeDescriptorContext.PropertyDescriptor.Attributes.OfType<AlwaysShowDropDownEditorAttribute>().Any())
                        return; // this is tricky.  what we need to do is, if the selection is a modal style with null given, we need to NOT
                                // necessarily persist the null value...so return here (in which case the return value of the standard value is left untouched (almost no change)...but
                                // draw the preview image from the standard value that was passed in.

                    // this is to support the case of dynamic properties where the result is actually a brand new collection and the existing value
                    // turns into  null.  This would result in the collection being set to null even though it wasn't changes.
                    if (result == CurrentValue)
                        result = PropertyDescriptor.GetValue(CurrentObject);
                    else if (result != null && Converter != null && Converter.CanConvertFrom(TypeDescriptorContext, result.GetType()))
                        result = Converter.ConvertFrom(TypeDescriptorContext, CultureInfo.InvariantCulture, result);

                    // By this point, a result that is the same instance as CurrentValue has been
                    // replaced by a fresh read of the property. A result of another type that the
                    // converter accepts has been converted with the invariant culture. SetValue
                    // then checks the type and writes the property.
                    SetValue(result);
                }
                finally
                {
                    // This runs even when the editor or SetValue throws, so the context is never
                    // left suspended.
                    TypeDescriptorContext.ResumeComponentChanges();
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown as an ApplicationException that keeps the
                // original exception as its inner exception.
                mLogger.LogError<UIEditorService>(ShellLoggerConsts.TYPE_EDITOR, ex, ex.Message);
                throw new ApplicationException("Error editing value: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Editor"/> provides
        /// an image for a given value.
        /// </summary>
        /// <returns>
        /// <c>True</c> if <see cref="UITypeEditor.PaintValue(object,System.Drawing.Graphics,System.Drawing.Rectangle)"/>
        /// is implemented; otherwise, <c>False</c>.
        /// </returns>
        public bool GetPaintValueSupported()
        {
            // This is false when there is no editor, which makes GetPreviewImage return null.
            return this.Editor != null && this.Editor.GetPaintValueSupported();
        }

        /// <summary>
        /// Paints a representative value in the specified <see cref="Graphics"/> within
        /// the specified rectangle on a Windows Form.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to paint.</param>
        /// <param name="canvas">A <see cref="Graphics"/> object indicating where and how to paint.</param>
        /// <param name="rectangle">A <see cref="Rectangle"/> indicating where the paint should occur and how big the area is.</param>
        [ExcludeFromCodeCoverage]
        public void PaintValue(object value, Graphics canvas, Rectangle rectangle)
        {
            // With no editor, nothing is painted.
            this.Editor?.PaintValue(value, canvas, rectangle);
        }

        /// <summary>
        /// Gets the style of editor used by the value editor.
        /// </summary>
        /// <returns>
        /// A <see cref="UITypeEditorEditStyle"/> value indicating the style of editor used by the <see cref="Editor"/>.
        ///   If there is no value editor, this method returns <see cref="UITypeEditorEditStyle.None"/>.
        /// </returns>
        public UITypeEditorEditStyle GetEditStyle()
        {
            // The editor is asked without a context, unlike DropEditor and InitializeEditor, which
            // pass TypeDescriptorContext. No editor gives None.
            return this.Editor?.GetEditStyle() ?? UITypeEditorEditStyle.None;
        }

        /// <summary>
        /// Gets the string value of the specified object value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value.</param>
        /// <returns>The string value of the value or <see cref="string.Empty"/> if no converter is available.</returns>
        public string GetValueAsShortText(object value)
        {
            try
            {
                // Unlike GetValueAsText, strings and null are also passed to the converter here
                // when it can produce text.
                if (Converter != null && Converter.CanConvertTo(typeof(string)))
                {
                    // DEV NOTE:  Legacy Tracker Logic //

                    // backwards compat for supporting previously defined short display values from legacy property implementation
                    if (LegacyGetValueAsShortText(value, out string convertedValue))
                        return convertedValue;
                    return Converter.ConvertToString(TypeDescriptorContext, value);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged under the shell category and fall through to the plain-text
                // fallback below.
                mLogger.LogError<UIEditorService>(ShellLoggerConsts.SHELL, ex, ex.Message);
            }

            if (value is string s)
                return s;

            // Null becomes empty text; any other value uses ToString.
            return value != null ? value.ToString() : string.Empty;
        }

        /// <summary>
        /// Sets the specified value for the <see cref="CurrentObject"/>.
        /// </summary>
        /// <param name="selectedValue">
        /// An <see cref="object"/> indicating the value to be set.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///   <see cref="EditedType"/> is <c>Null</c>.
        /// </exception>
        public void SetValue(object selectedValue)
        {
            // EditedType is set by InitializeEditor, so this throws when SetValue is called before
            // Initialize.
            if (EditedType == null)
                throw new ArgumentNullException("EditType is not set yet.");

            // A value whose runtime type ConvertHelper cannot map to EditedType is logged and
            // ignored. CurrentValue and the property stay unchanged, and no ValueChanged is
            // raised. Null skips this check.
            if (selectedValue != null && !ConvertHelper.CanConvert(selectedValue.GetType(), EditedType))
            {
                var ex = new ArgumentException($"Could not convert value: {selectedValue} to type: {EditedType.Name}");
                this.mLogger.LogError<UIEditorService>(ShellLoggerConsts.TYPE_EDITOR, ex, ex.Message);
                return;
            }

            // CurrentValue is updated before the write decision, so the preview below reflects the
            // selected value even when the property is not written.
            CurrentValue = selectedValue;

            // GetIsDefault receives the descriptor itself, so the IsDefault lookup runs on the
            // descriptor object's own properties.
            var isDefault = GetIsDefault(PropertyDescriptor);
            var value = GetPropertyValue(PropertyDescriptor);

            // The property is written when exactly one side is null or Equals returns false. Equal
            // non-null values are written only when isDefault is true, and two nulls are never
            // written. Example: the property holds 5, 5 is selected and isDefault is false, so
            // nothing is written but ValueChanged still fires.
            if ((value == null && selectedValue != null) ||
                ((value != null && selectedValue == null) || (value != null && !value.Equals(selectedValue)) ||
                    ((value != null && value.Equals(selectedValue)) && isDefault)))
                PropertyDescriptor.SetValue(CurrentObject, selectedValue);

            // This is raised for every accepted value, with a null brush when the editor cannot
            // paint.
            ValueChanged?.Invoke(GetPreviewImage());
        }

        /// <summary>
        /// Gets a value indicating whether the given object value is the default value for the given property.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the default value.</param>
        /// <returns>
        /// <c>True</c> if the current value of the property is the default; otherwise, <c>False</c>.
        /// </returns>
        public virtual bool GetIsDefault(object component)
        {
            // The method reads a boolean property named IsDefault through TypeDescriptor. Objects
            // without such a property count as not default.
            if (component == null)
                throw new ArgumentNullException("component");
            var property = TypeDescriptor.GetProperties(component)["IsDefault"];
            return property != null && (bool) property.GetValue(component);
        }

        /// <summary>
        /// Retrieves the current value of the <see cref="PropertyDescriptor"/>.
        /// </summary>
        /// <param name="descriptor">
        /// The <see cref="PropertyDescriptor"/> of which to retrieve the value.
        /// </param>
        /// <returns>
        /// An <see cref="object"/> value indicating the current value of the <see cref="PropertyDescriptor"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///   <paramref name="descriptor"/> is <c>Null</c>.
        /// </exception>
        public virtual object GetPropertyValue(PropertyDescriptor descriptor)
        {
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            // The value is read from CurrentObject, so it depends on the view service set in
            // Initialize.
            return descriptor.GetValue(CurrentObject);
        }

        /// <summary>
        /// Gets a <see cref="ImageBrush"/> used in the bottom left corner of the window as a preview for the value.
        /// </summary>
        /// <returns>A <see cref="Color"/> if selected value is a color, an <see cref="ImageBrush"/> if selected value is an image, otherwise <c>Null</c>.</returns>
        public Brush GetPreviewImage()
        {
            // The short text of CurrentValue is passed as the preview caption. Without paint
            // support or a preview service, the result is null.
            return GetPaintValueSupported() ? mImagePreviewService?.GetPreviewImage(Editor, CurrentValue, GetValueAsShortText(CurrentValue)) : null;
        }

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="value">
        /// The <see cref="object"/> value to set.
        /// </param>
        /// <exception cref="ArgumentException">
        ///   <see cref="Converter"/> is <c>Null</c>.
        /// </exception>
        public void SetStringValue(string value)
        {
            // A missing converter throws, while a converter that cannot parse strings turns the
            // call into a silent no-op.
            if (Converter == null)
                throw new ArgumentException("Converter is not set for the editor.");
            if (!Converter.CanConvertFrom(typeof(string)))
                return;
            // Text is parsed with the current culture, unlike DropEditor's invariant conversion.
            // The parsed value then goes through SetValue's type check.
            var val = Converter.ConvertFromString(TypeDescriptorContext, CultureInfo.CurrentCulture, value);
            SetValue(val);
        }

        /// <summary>
        /// Initializes the various editors used by this service again.  This
        /// is needed for initialization from a dialog as it requires to be
        /// redone once a docview is actually loaded.
        /// </summary>
        public void Refresh()
        {
            // Only CurrentValue is reloaded; Editor, Converter and the context keep what
            // Initialize set.
            LoadCurrentValue();
        }

        /// <summary>
        /// Release the unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // dispose is required because some editors could be disposable.
            // not all editors provided are always Disposable
            if (Editor is IDisposable)
                ((IDisposable) Editor).Dispose();
            Editor = null;
            //if editor provider is disposable then disposed it as well
            if (this.mEditorProvider != null)
            {
                // dispose is required because some editorprovider could be disposable.
                // not all editorprovider are always Disposable
                if (this.mEditorProvider is IDisposable)
                    ((IDisposable) mEditorProvider).Dispose();
                this.mEditorProvider = null;
            }
            // Clearing the view service makes CurrentObject null, so later SetValue or DropEditor
            // calls have no object to write to.
            this.mServiceProvider = null;
            this.mUIEditorViewService = null;
            Editor = null;
        }

        #region Protected methods

        /// <summary>
        /// Test internal for unit testing
        /// Determines if a <see cref="Type"/> is derived from <see cref="IEnumerable"/>.
        /// </summary>
        /// <param name="type">The <see cref="Type"/> to check.</param>
        /// <returns><c>True</c> if the <paramref name="type"/> implements <c>System.Collections.IEnumerable</c>; otherwise, <c>False</c>.</returns>
        protected internal bool IsCollectionType(Type type)
        {
            // The match is by simple interface name through GetInterface. String is excluded even
            // though it implements IEnumerable, so string properties are not given a collection
            // editor.
            return type != typeof (string) && type.GetInterface("IEnumerable") != null;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        [ExcludeFromCodeCoverage]
        private void LegacyInitializeConverter()
        {
            // The type is looked up by its assembly-qualified name without throwing. When it
            // cannot be loaded, the method stops and the legacy paths stay inactive.
            this.mExtendedTypeConverter = Type.GetType(LEGACY_EXTENDED_TYPE_CONVERTER_TYPE, false);
            if (this.mExtendedTypeConverter == null) 
                return;

            // Only a public method with this name that takes one object parameter and returns
            // string is accepted; if none matches, the field stays null.
            this.mConvertToShortDisplayString = this.mExtendedTypeConverter.GetMethods()
                .FirstOrDefault(m => m.Name == LEGACY_CONVERT_TO_SHORT_DISPLAY_STRING && m.ReturnType == typeof(string) 
                                                                                     && m.GetParameters().Length == 1
                                                                                     && m.GetParameters()[0].ParameterType 
                                                                                     == typeof(object));
            this.mConvertToDisplayString = this.mExtendedTypeConverter.GetMethods()
                .FirstOrDefault(m => m.Name == LEGACY_CONVERT_TO_DISPLAY_STRING && m.ReturnType == typeof(string)
                                                                              && m.GetParameters().Length == 1
                                                                              && m.GetParameters()[0].ParameterType
                                                                              == typeof(object));
        }

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="convertedValue">The short display text of the value.</param>
        /// <returns><c>True</c> if the legacy converter handled the value; otherwise, <c>False</c>.</returns>
        [ExcludeFromCodeCoverage]
        private bool LegacyGetValueAsShortText(object value, out string convertedValue)
        {
            // The legacy path applies only when the current converter is an instance of the legacy
            // type. It then returns true with whatever the located method produced, or null text
            // if no method was found.
            if (this.mExtendedTypeConverter?.IsInstanceOfType(Converter) ?? false)
            {
                convertedValue = (string)mConvertToShortDisplayString?.Invoke(Converter, new[] { value });
                return true;
            }
            convertedValue = null;
            return false;
        }

        /// <summary>
        /// DEVELOPER NOTE: For legacy raltarix property support!
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="convertedValue">The display text of the value.</param>
        /// <returns><c>True</c> if the legacy converter handled the value; otherwise, <c>False</c>.</returns>
        [ExcludeFromCodeCoverage]
        private bool LegacyGetValueAsText(object value, out string convertedValue)
        {
            // This uses the same rule as the short-text helper, but invokes the full
            // display-string method.
            if (this.mExtendedTypeConverter?.IsInstanceOfType(Converter) ?? false)
            {
                convertedValue = (string)mConvertToDisplayString?.Invoke(Converter, new[] { value });
                return true;
            }
            convertedValue = null;
            return false;
        }

        /// <summary>
        /// Loads the current value from the <see cref="PropertyDescriptor"/>.  If an exception is thrown, for
        /// example: MemberAccessException, it is swallowed and a default value of Null set with type default assigned if possible.
        /// </summary>
        private void LoadCurrentValue()
        {
            try
            {
                // Without a descriptor, CurrentValue becomes null; otherwise it is read from
                // CurrentObject.
                CurrentValue = ((PropertyDescriptor != null) ? PropertyDescriptor.GetValue(CurrentObject) : null);
            }
            catch
            {
                // Any read failure falls back to the default of a value type, for example 0 for
                // int or false for bool, so value-typed editors never receive null; reference
                // types get null.
                Type propertyType = PropertyDescriptor?.PropertyType;
                if(propertyType != null && propertyType.IsValueType == true)
                    CurrentValue = Activator.CreateInstance(propertyType);
                else
                    CurrentValue = null;
            }
        }

        #endregion
    }
}
