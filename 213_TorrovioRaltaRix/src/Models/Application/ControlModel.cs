/*
 * Holds one node of a captured control tree: an identifier, a type name, a reference number, a
 * free-form metadata bag and child nodes. Metadata values are plain objects, so the typed getter
 * first asks TryConvertMetadataValue to turn shapes produced by JSON deserialization back into the
 * requested type. Only after that does it fall back to a direct cast. MetadataConsts and
 * TechnologyConsts gather the string keys and technology names shared with other code, such as the
 * Web name the application serializer compares against.
 */
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix.Models.ControlTypes;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Torrovio.RaltaRix.Models.Application
{
    /// <summary>
    /// Represents metadata and a control hierarchies collected from a remote process.
    /// </summary>
    public class ControlModel : IApplicationControlModel
    {
        /// <summary>
        /// Gets or sets the control ID.
        /// </summary>
        public string ControlId { get; set; }
        
        /// <summary>
        /// Gets or sets the control type.
        /// </summary>
        public string ControlType { get; set; }

        /// <summary>
        /// Gets or sets the element reference ID.
        /// </summary>
        public int ElementReferenceId { get; set; }

        /// <summary>
        /// Gets or sets the control metadata.
        /// </summary>
        public Dictionary<string, object> Metadata { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Gets or sets the child controls.
        /// </summary>
        public List<ControlModel> ChildControls { get; set; } = new List<ControlModel>();
        /// <summary>
        /// Gets the list of child control models.
        /// </summary>
        public List<ControlModel> GetChildren() => ChildControls;
        /// <summary>
        /// Gets the metadata value for the specified key.
        /// </summary>
        /// <param name="key">The metadata key.</param>
        /// <returns>The metadata value, or null if not found.</returns>
        public object GetMetadataValue(string key)
        {
            // A null or empty key returns null without touching the dictionary, because a
            // Dictionary lookup throws on a null key.
            if (string.IsNullOrEmpty(key))
                return null;

            // The lookup uses the dictionary's own comparer. The dictionary created by the
            // initializer compares keys case-sensitively, so TagName and tagname are different
            // keys there.
            if (Metadata.TryGetValue(key, out object value))
                return value;

            return null;
        }

        /// <summary>
        /// Gets the metadata value for the specified key as the specified type.
        /// </summary>
        /// <typeparam name="T">The type of value to return.</typeparam>
        /// <param name="key">The metadata key.</param>
        /// <returns>The metadata value as type T, or default(T) if not found.</returns>
        public T GetMetadataValue<T>(string key)
        {
            // An empty or null key returns default(T): null for reference types, 0 for int and
            // IntPtr.Zero for IntPtr.
            if (string.IsNullOrEmpty(key))
                return default;

            // Conversion is tried first, so JSON-shaped values such as JObject rectangles and long
            // numbers reach the caller as the requested type rather than failing the cast below.
            if (Metadata.TryGetValue(key, out object value) && this.TryConvertMetadataValue(value, out T converted))
                return converted;

            // For values the converter does not handle, this falls back to a direct cast. The cast
            // throws InvalidCastException when the stored object is not a T, for example when a
            // string is stored where an int is requested.
            if (Metadata.TryGetValue(key, out object raw))
                return (T)raw;

            // A missing key yields default(T) rather than throwing.
            return default;
        }

        /// <summary>
        /// Attempts to convert a metadata value to the specified type. This method is necessary because the metadata values are stored as object type and may require deserialization if they were transmitted as JSON, which results in them being represented as JObject instances.
        /// </summary>
        /// <typeparam name="T">The target type to convert the metadata value to.</typeparam>
        /// <param name="sourceObj">The metadata value to convert.</param>
        /// <param name="deserializedValue">The converted value if the conversion is successful; otherwise, default value of T.</param>
        /// <returns><c>true</c> if the conversion was successful; otherwise, <c>false</c>.</returns>
        private bool TryConvertMetadataValue<T>(object sourceObj, out T deserializedValue)
        {
            // A rectangle arrives from JSON as a JObject. It is read into RaltaRixRectangle and
            // turned into a System.Drawing.Rectangle through GetSystemRectangle.
            if (sourceObj is JObject jObj && typeof(T) == typeof(Rectangle))
            {
                RaltaRixRectangle rect = jObj.ToObject<RaltaRixRectangle>();
                deserializedValue = (T)(object)rect.GetSystemRectangle();
                return true;
            }

            // Json.NET reads whole JSON numbers as long, so a handle stored as a number is rebuilt
            // into an IntPtr from that 64-bit value.
            if (sourceObj is long && typeof(T) == typeof(IntPtr)) // if this is a window control
            {
                // In a 32-bit process, the IntPtr constructor throws OverflowException for values
                // outside the int range.
                deserializedValue = (T)(object)new IntPtr((Int64)sourceObj);
                return true;
            }

            // The same long shape is narrowed when an int is requested; for example, a Depth of 3
            // read back as 3L becomes 3.
            if (sourceObj is long && typeof(T) == typeof(int)) // this happens when Newtonsoft json.net deserializes
            {
                // In the default unchecked context, a long outside the int range wraps silently
                // instead of throwing: 4294967297 becomes 1.
                deserializedValue = (T)(object)((int)(Int64)sourceObj);
                return true;
            }

            // Every other pairing of source and target reports failure with default(T), leaving
            // GetMetadataValue<T> to try a plain cast.
            deserializedValue = default;
            return false;
        }
    }

    /// <summary>
    /// Represents common metadata consts.
    /// </summary>
    public class MetadataConsts
    {
        /// <summary>
        /// Const for the BoundingRectangle property.
        /// </summary>
        public const string BOUNDING_RECTANGLE = "BoundingRectangle";
        /// <summary>
        /// Const for the container name property.
        /// </summary>
        public const string CONTAINER_NAME = "ContainerName";
        /// <summary>
        /// Const for the Name property.
        /// </summary>
        public const string NAME = "Name";
        /// <summary>
        /// Const for the window handle property.
        /// </summary>
        public const string WINDOW_HANDLE = "WindowHandle";
        /// <summary>
        /// Const for the top-level reference Id property
        /// </summary>
        public const string TOP_LEVEL_REFERENCE_ID = "TopLevelReferenceId";
        /// <summary>
        /// Const for the Id property.
        /// </summary>
        public const string ID = "Id";
        /// <summary>
        /// Const for the URL property.
        /// </summary>
        public const string URL = "URL";
        /// <summary>
        /// Const for the Role property.
        /// </summary>
        public const string ROLE = "Role";
        /// <summary>
        /// Const for the AutomationId property.
        /// </summary>
        public const string AUTOMATION_ID = "AutomationId";
        /// <summary>
        /// Const for the ClassName property.
        /// </summary>
        public const string CLASS_NAME = "ClassName";
        /// <summary>
        /// Const for the Depth property.
        /// </summary>
        public const string DEPTH = "Depth";
        /// <summary>
        /// Const for the FrameworkId property.
        /// </summary>
        public const string FRAMEWORK_ID = "FrameworkId";
        /// <summary>
        /// Const for the IsEnabled property.
        /// </summary>
        public const string IS_ENABLED = "IsEnabled";
        /// <summary>
        /// Const for the IsSelected property.
        /// </summary>
        public const string IS_SELECTED = "IsSelected";
        /// <summary>
        /// Const for the ProcessId property.
        /// </summary>
        public const string PROCESS_ID = "ProcessId";
        /// <summary>
        /// Const for the TopLevelContainerControlType property.
        /// </summary>
        public const string TOP_LEVEL_CONTAINER_CONTROL_TYPE = "TopLevelContainerControlType";
        /// <summary>
        /// Const for the Checked property.
        /// </summary>
        public const string CHECKED = "Checked";
        /// <summary>
        /// Const for the CheckState property.
        /// </summary>
        public const string CHECK_STATE = "CheckState";
        /// <summary>
        /// Const for the ColumnCount property.
        /// </summary>
        public const string COLUMN_COUNT = "ColumnCount";
        /// <summary>
        /// Const for the ColumnNames property.
        /// </summary>
        public const string COLUMN_NAMES = "ColumnNames";
        /// <summary>
        /// Const for the Columns property.
        /// </summary>
        public const string COLUMNS = "Columns";
        /// <summary>
        /// Const for the Count property.
        /// </summary>
        public const string COUNT = "Count";
        /// <summary>
        /// Const for the Enabled property.
        /// </summary>
        public const string ENABLED = "Enabled";
        /// <summary>
        /// Const for the IsPassword property.
        /// </summary>
        public const string IS_PASSWORD = "IsPassword";
        /// <summary>
        /// Const for the Items property.
        /// </summary>
        public const string ITEMS = "Items";
        /// <summary>
        /// Const for the MaxLength property.
        /// </summary>
        public const string MAX_LENGTH = "MaxLength";
        /// <summary>
        /// Const for the MultiSelect property.
        /// </summary>
        public const string MULTISELECT = "MultiSelect";
        /// <summary>
        /// Const for the NodeCount property.
        /// </summary>
        public const string NODE_COUNT = "NodeCount";
        /// <summary>
        /// Const for the Nodes property.
        /// </summary>
        public const string NODES = "Nodes";
        /// <summary>
        /// Const for the ReadOnly property.
        /// </summary>
        public const string READ_ONLY = "ReadOnly";
        /// <summary>
        /// Const for the RowCount property.
        /// </summary>
        public const string ROW_COUNT = "RowCount";
        /// <summary>
        /// Const for the SelectedIndex property.
        /// </summary>
        public const string SELECTED_INDEX = "SelectedIndex";
        /// <summary>
        /// Const for the Tabs property.
        /// </summary>
        public const string TABS = "Tabs";
        /// <summary>
        /// Const for the Text property.
        /// </summary>
        public const string TEXT = "Text";
        /// <summary>
        /// Const for the View property.
        /// </summary>
        public const string VIEW = "View";
        /// <summary>
        /// Const for the Row property.
        /// </summary>
        public const string ROW = "Row";
        /// <summary>
        /// Const for the Rows property.
        /// </summary>
        public const string ROWS = "Rows";
        /// <summary>
        /// Const for the Column property.
        /// </summary>
        public const string COLUMN = "Column";
        /// <summary>
        /// Const for the Position property.
        /// </summary>
        public const string POSITION = "Position";
        /// <summary>
        /// Const for the Length property.
        /// </summary>
        public const string LENGTH = "Length";
        /// <summary>
        /// Const for the Protected property.
        /// </summary>
        public const string PROTECTED = "Protected";
        /// <summary>
        /// Const for the FieldType property.
        /// </summary>
        public const string FIELD_TYPE = "FieldType";
    }

    /// <summary>
    /// Represents common technology consts.
    /// </summary>
    public class TechnologyConsts
    {
        /// <summary>
        /// Const for the Windows technology.
        /// </summary>
        public const string WINDOWS = "Windows";
        /// <summary>
        /// Const for the Web technology.
        /// </summary>
        public const string WEB = "Web";
        /// <summary>
        /// Const for the Java technology.
        /// </summary>
        public const string JAVA = "Java";
        /// <summary>
        /// Const for the Text technology.
        /// </summary>
        public const string TEXT = "Text";
    }
}
