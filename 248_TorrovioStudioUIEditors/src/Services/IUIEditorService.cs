using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Media;
using Brush = System.Windows.Media.Brush;

namespace Torrovio.Studio.UI.Editors.Services
{
    /// <summary>
    /// Provides a service for exposing editors through the "shell" UI.
    /// </summary>
    public interface IUIEditorService
    {
        /// <summary>
        /// Gets or sets a <see cref="TypeConverter"/>.
        /// </summary>
        TypeConverter Converter { get; set; }

        /// <summary>
        /// Gets an <see cref="IUIEditorTypeDescriptorContext"/>.
        /// </summary>
        IUIEditorTypeDescriptorContext TypeDescriptorContext { get; }

        /// <summary>
        /// Gets the <see cref="PropertyDescriptor"/> associated with the edited object.
        /// </summary>
        PropertyDescriptor PropertyDescriptor { get; }

        /// <summary>
        /// Gets or sets the design-time <see cref="UITypeEditor"/>.
        /// </summary>
        UITypeEditor Editor { get; set; }

        /// <summary>
        /// Gets the current edited instance from the <see cref="UIEditorViewService"/>.
        /// </summary>
        object CurrentObject { get; }

        /// <summary>
        /// Gets or sets the <see cref="Type"/> of object being edited.
        /// </summary>
        Type EditedType { get; set; }

        /// <summary>
        /// Gets or sets the current value of the property.
        /// </summary>
        object CurrentValue { get; set; }

        /// <summary>
        /// Occurs when the the value has been submitted, the color or image preview changes.
        /// </summary>
        event Action<Brush> ValueChanged;

        /// <summary>
        /// Gets a value indicating whether the service-context specifies a read-only opertion.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Initialize the service.
        /// </summary>
        /// <param name="service">The <see cref="IUIEditorViewService"/> hosting the editor.</param>
        /// <param name="descriptor">The <see cref="PropertyDescriptor"/>.</param>
        /// <param name="instance">The edited object.</param>
        void Initialize(IUIEditorViewService service, PropertyDescriptor descriptor, object instance);
        
        /// <summary>
        /// Gets the style of editor used by the value editor.
        /// </summary>
        /// <returns>The <see cref="UITypeEditorEditStyle"/> of the editor.</returns>
        UITypeEditorEditStyle GetEditStyle();
        /// <summary>
        /// Gets a value indicating whether the <see cref="Editor"/> provides
        /// an image for a given value.
        /// </summary>
        /// <returns>
        /// <c>True</c> if <see cref="UITypeEditor.PaintValue(object,System.Drawing.Graphics,System.Drawing.Rectangle)"/>
        /// is implemented; otherwise, <c>False</c>.
        /// </returns>
        bool GetPaintValueSupported();

        /// <summary>
        /// Paints a representative value in the specified <see cref="Graphics"/> within
        /// the specified rectangle on a Windows Form.
        /// </summary>
        /// <param name="value">The <see cref="object"/> to paint.</param>
        /// <param name="canvas">A <see cref="Graphics"/> object indicating where and how to paint.</param>
        /// <param name="rectangle">A <see cref="Rectangle"/> indicating where the paint should occur and how big the area is.</param>
        void PaintValue(object value, Graphics canvas, Rectangle rectangle);

        /// <summary>
        /// Displays the <see cref="UIEditorViewService"/> for the service.
        /// </summary>
        /// <param name="service">An instance of <see cref="IUIEditorViewService"/>.</param>
        void DropEditor(IUIEditorViewService service);

        /// <summary>
        /// Gets a value indicating whether a standard values collection is available for the property.
        /// </summary>
        /// <returns>
        /// <c>True</c> if a standard values collection is available for the property; otherwise, <c>False</c>.
        /// </returns>
        bool GetStandardValuesSupported();
        
        /// <summary>
        /// Gets the string value of the specified object value.
        /// </summary>
        /// <param name="value">the object to convert.</param>
        /// <returns>The string value of the object. Generally, a name that can display to the user.</returns>
        string GetValueAsText(object value);

        /// <summary>
        /// Gets a collection of standard <see cref="object"/> values.
        /// </summary>
        /// <returns>A collection of standard <see cref="object"/> values, if available; otherwise, an empty collection.</returns>
        object[] GetStandardValues();
        /// <summary>
        /// Gets the string value of the specified object value.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value.</param>
        /// <returns>The string value of the value or <see cref="string.Empty"/> if no converter is available.</returns>
        string GetValueAsShortText(object value);

        /// <summary>
        /// Sets the specified value for the <see cref="CurrentObject"/>.
        /// </summary>
        /// <param name="selectedValue">An <see cref="object"/> indicating the value to be set.</param>
        void SetValue(object selectedValue);

        /// <summary>
        /// Sets the value of the property.
        /// </summary>
        /// <param name="value">The <see cref="object"/> value to set.</param>
        void SetStringValue(string value);

        /// <summary>
        /// Gets a value indicating whether the given object value is the default value for the given property.
        /// </summary>
        /// <param name="component">The component with the property for which to retrieve the default value.</param>
        /// <returns><c>True</c> if the current value of the property is the default; otherwise, <c>False</c>.</returns>
        bool GetIsDefault(object component);

        /// <summary>
        /// Retrieves the current value of the <see cref="PropertyDescriptor"/>.
        /// </summary>
        /// <param name="descriptor">The <see cref="PropertyDescriptor"/> of which to retrieve the value.</param>
        /// <returns> current value of the <see cref="PropertyDescriptor"/>.</returns>
        object GetPropertyValue(PropertyDescriptor descriptor);

        /// <summary>
        /// Gets a <see cref="Brush"/> used in the bottom left corner of the window as a preview for the value.
        /// </summary>
        /// <returns>preview image or <c>Null</c> where appropriate.</returns>
        Brush GetPreviewImage();

        /// <summary>
        /// Initializes the various editors used by this service again.  This
        /// is needed for initialization from a dialog as it requires to be
        /// redone once a docview is actually loaded.
        /// </summary>
        void Refresh();
    }
}
