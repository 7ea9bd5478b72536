/*
 * Holds one named project setting and maps it to and from a two-element JSON array through
 * ProjectSettingConverter, which the JsonConverter attribute makes Json.NET use wherever a
 * ProjectSetting is serialized. Reading fills only Name and ValueText, keeping the second element
 * as text. Writing uses Value if it is set, otherwise ValueText, otherwise an empty string, as the
 * second element. ProjectSettingsConsts supplies the project file extension, the settings file
 * name and the well-known setting keys.
 */
namespace Torrovio.RaltaRix.Settings
{
    /// <summary>
    /// Represents an instance of a custom project setting in .torrovioProject file.
    /// custom-settings   :
    /// - - ReduceWaitTimes
    /// - - false
    /// - - "ADORecordSet"
    /// - ArraySetting
    /// - [
    /// -   "Hello",
    /// -   5
    /// - ]
    /// </summary>
    [global::Newtonsoft.Json.JsonConverter(typeof(ProjectSettingConverter))]
    [global::System.Diagnostics.DebuggerDisplay("{Name}")]
    public class ProjectSetting
    {
        /// <summary>
        /// Constructor
        /// ProjectSetting.cs
        /// </summary>
        public ProjectSetting()
        {
        }

        /// <summary>
        /// Constructor
        /// ProjectSetting.cs
        /// </summary>
        public ProjectSetting(ProjectSetting projectSetting)
        {
            // A null source is rejected here, before any of its properties is read.
            if (projectSetting == null)
            {
                throw new global::System.ArgumentNullException(nameof(projectSetting));
            }

            // All four properties are copied, both Value and ValueText included, so the copy
            // writes the same JSON as its source.
            this.Name = projectSetting.Name;
            this.Type = projectSetting.Type;
            // Value is copied as a reference, so a mutable object held in Value is shared by the
            // original and the copy.
            this.Value = projectSetting.Value;
            this.ValueText = projectSetting.ValueText;
        }

        /// <summary>
        /// Gets or sets the Name of the Project Setting
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Type of the Project Setting
        /// </summary>
        public global::System.Type Type { get; set; }

        /// <summary>
        /// Gets or sets the Value of the Project Setting
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the Value Text of the Project Setting
        /// </summary>
        public string ValueText { get; set; }
    }

    /// <summary>
    /// This class provides a JSON converter for the ProjectSetting class, which is used
    /// to serialize and deserialize ProjectSetting objects in a custom format.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class ProjectSettingConverter : global::Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Determines if the object type can be converted to a <see cref="ProjectSetting"/>.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>True if type can be converted to a project setting.</returns>
        public override bool CanConvert(global::System.Type objectType)
        {
            // Only the exact ProjectSetting type matches here; derived types are not claimed
            // through CanConvert.
            return objectType == typeof(ProjectSetting);
        }

        /// <summary>
        /// Custom method to read the JSON data.
        /// The JToken type can't be used, because we don't know what the value type might be. The value type could be
        /// a string, number, boolean, array, or object, so we will use JArray and should never have more than two elements.
        /// </summary>
        /// <param name="reader">The JSON reader object.</param>
        /// <param name="objectType">The type of the object being read.</param>
        /// <param name="existingValue">The existing value of the object being read.</param>
        /// <param name="serializer">The serializer object.</param>
        /// <returns>The ProjectSetting object read from the JSON data.</returns>
        public override object ReadJson(global::Newtonsoft.Json.JsonReader reader, global::System.Type objectType, object existingValue, global::Newtonsoft.Json.JsonSerializer serializer)
        {
            // Loads the whole array at the reader's position, and JArray.Load throws if the
            // current token does not start an array. Both elements are then read by position, so
            // the array must hold at least two, as in ["ReduceWaitTimes", false].
            global::Newtonsoft.Json.Linq.JArray jProjectSettings = global::Newtonsoft.Json.Linq.JArray.Load(reader);
            // Type and Value stay null after a read, so the next WriteJson takes its ValueText
            // branch. A boolean's token text is "False" or "True", and lowering it gives "false",
            // which JToken.Parse accepts on that write. Other tokens keep their text: 5 becomes
            // "5", and a string element keeps its characters, including any quotes WriteJson
            // embedded.
            return new ProjectSetting()
            {
                Name = (string)jProjectSettings[0],
                ValueText = jProjectSettings[1] != null && jProjectSettings[1].Type == global::Newtonsoft.Json.Linq.JTokenType.Boolean ? jProjectSettings[1].ToString().ToLower() : jProjectSettings[1]?.ToString(),
            };
        }

        /// <summary>
        /// Write the JSON representation of the ProjectSetting instance.
        /// The JSON representation is an array that contains the Name and Value.
        /// IE: "custom-setting":["ReduceWaitTimes",false] would be the representation
        /// when a ProjectSetting Name is "ReduceWaitTimes" and the Value is boolean false
        /// </summary>
        /// <param name="writer">The JSON writer instance.</param>
        /// <param name="value">The ProjectSetting object to write.</param>
        /// <param name="serializer">The JSON serializer instance.</param>
        public override void WriteJson(global::Newtonsoft.Json.JsonWriter writer, object value, global::Newtonsoft.Json.JsonSerializer serializer)
        {
            // Element 0 is always Name and element 1 is exactly one value chosen below, which
            // matches the positions ReadJson indexes.
            global::Newtonsoft.Json.Linq.JArray jProjectSettings = new global::Newtonsoft.Json.Linq.JArray();
            ProjectSetting ps = (ProjectSetting)value;
            jProjectSettings.Add(ps.Name);

            //
            // The Value is set because it was derived from ValueText
            //
            if (ps.Value != null)
            {
                // The caller's serializer converts Value, so its settings and converters shape the
                // token.
                var token = global::Newtonsoft.Json.Linq.JToken.FromObject(ps.Value, serializer);
                if (token.Type == global::Newtonsoft.Json.Linq.JTokenType.String)
                {
                    // A string token is added as its text wrapped in literal quote characters, so
                    // Value Hello is written as the JSON string "\"Hello\"". ReadJson returns that
                    // text with the quotes kept. The ValueText branch then parses it back to the
                    // same output, so the form stays the same across read and write cycles.
                    jProjectSettings.Add($"\"{token}\"");
                }
                else
                {
                    // Non-string tokens such as false, 5 or an array are added as JSON values,
                    // which gives the ["ReduceWaitTimes", false] form.
                    jProjectSettings.Add(token);
                }
            }
            else if (!string.IsNullOrEmpty(ps.ValueText))
            {
                // ValueText must be valid JSON text. "false", "5" and "\"Hello\"" all parse, but a
                // bare Hello makes JToken.Parse throw JsonReaderException.
                var token = global::Newtonsoft.Json.Linq.JToken.Parse(ps.ValueText);
                // The parsed token is written back without indentation and added as a string.
                // ValueText "false" is therefore written as the string "false", and "[1, 2]" as
                // the string "[1,2]".
                jProjectSettings.Add(token.ToString(global::Newtonsoft.Json.Formatting.None));
            }
            else
            {
                //
                // A value should always be added, if we reach this statement, we should
                // figure out why there isn't a value and what scenario it's going to take.
                //
                jProjectSettings.Add(string.Empty);
            }

            // The array is written as a single token at the writer's current position.
            jProjectSettings.WriteTo(writer);
        }
    }

    /// <summary>
    /// Project settings constants
    /// </summary>
    public static class ProjectSettingsConsts
    {
        /// <summary>
        /// Solution file extension
        /// </summary>
        public static readonly string PROJECT_EXTENSION = ".torrovioProject";

        /// <summary>
        /// Name of settings file
        /// </summary>
        public static readonly string PROJECT_SETTINGS_FILE = "project.pSettings";

        /// <summary>
        /// Key to deployment version
        /// </summary>
        public static readonly string DEPLOYMENT_VERSION = "DeploymentVersion";

        /// <summary>
        /// Key to whether deployment version should be auto incremented at build
        /// </summary>
        public static readonly string DEPLOYMENT_INCREMENT_VERSION = "IncrementVersion";

        /// <summary>
        /// Key to Assembly references
        /// </summary>
        public static readonly string ASSEMBLY_REFERENCES = "AssemblyReferences";

        /// <summary>
        /// Key to whether project started should be suppressed
        /// </summary>
        public static readonly string SUPPRESS_PROJECT_STARTED = "SuppressProjectStarted";

        /// <summary>
        /// Key to toggling multi-profile for a project
        /// </summary>
        public static readonly string MULTI_PROFILE_ENABLED = "MultiProfileEnabled";

        /// <summary>
        /// Key to force pre-loading of schemas when multi-profile is enabled.
        /// </summary>
        public static readonly string CONTEXT_FORCE_PRELOAD = "ContextForcePreload";
    }
}
