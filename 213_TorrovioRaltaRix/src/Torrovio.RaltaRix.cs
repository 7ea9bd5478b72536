/*
 * Declares the metadata attributes that tag classes, methods and properties for other parts of the
 * program to read, along with event-argument classes, constant tables and a few value types with
 * real behavior. CultureInfoData stores a culture as either a fixed culture or one of three
 * sentinel names, and ToString emits exactly the text its string constructor reads back.
 * SensitiveData keeps text in a SecureString and compares two instances by copying both into
 * BSTRs, which are zeroed once the comparison ends. SensitiveDataConverter creates SensitiveData
 * from strings and value types, and turns it back into a string or value type on request.
 */
namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Allowed execution types
    /// </summary>
    [global::System.AttributeUsage((global::System.AttributeTargets.Class
                | (global::System.AttributeTargets.Method
                | (global::System.AttributeTargets.Property
                | (global::System.AttributeTargets.Event | global::System.AttributeTargets.Interface)))))]
    public class AllowedExecutionAttribute : global::System.Attribute
    {
        /// <summary>
        /// Allowed execution types
        /// </summary>
        public AllowedExecutionAttribute(AllowedExecutionType allowedExecutionType)
        {
            // The usage above allows classes, methods, properties, events and interfaces.
            // AllowMultiple keeps its default of false, so each target carries at most one
            // execution type, stored unchanged here.
            this.AllowedExecutionType = allowedExecutionType;
        }

        /// <summary>
        /// AllowedExecutionType
        /// </summary>
        public AllowedExecutionType AllowedExecutionType { get; }
    }

    /// <summary>
    /// Provides a readonly name for the class
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class ApplicationNameAttribute : global::System.Attribute
    {
        /// <summary>
        /// Constructor with a name for the class. Assumes that the type is Name
        /// </summary>
        /// <param name="name"></param>
        public ApplicationNameAttribute(string name)
            : this(name, ApplicationNameType.Name)
        {
        }

        /// <summary>
        /// Constructor accepting a name and name type for the class
        /// </summary>
        /// <param name="name"></param>
        /// <param name="type"></param>
        public ApplicationNameAttribute(string name, ApplicationNameType type)
        {
            // An empty name is rejected along with null, both as ArgumentNullException, so a
            // constructed attribute always has a non-empty Name.
            if (string.IsNullOrEmpty(name))
            {
                throw new global::System.ArgumentNullException("name");
            }

            // The one-argument constructor arrives here with ApplicationNameType.Name.
            // [ApplicationName("X")] and [ApplicationName("X", ApplicationNameType.Name)]
            // therefore produce the same Name and Type.
            this.Name = name;
            this.Type = type;
        }

        /// <summary>
        /// Gets the name
        /// </summary>
        public string Name
        {
            // Name and Type are get-only, so they are set only in the constructor and never change
            // afterwards.
            get;
        }

        /// <summary>
        /// Gets the name type
        /// </summary>
        public ApplicationNameType Type
        {
            get;
        }
    }

    /// <summary>
    /// EventArgs for the AssemblyChanged event
    /// </summary>
    public class AssemblyChangedEventArgs : global::System.EventArgs
    {
        /// <summary>
        /// Construct a new <see cref="AssemblyChangedEventArgs"/>
        /// </summary>
        /// <param name="oldAssembly">Old assembly</param>
        /// <param name="newAssembly">New assembly</param>
        public AssemblyChangedEventArgs(Torrovio.RaltaRix.Services.IAssembly oldAssembly, Torrovio.RaltaRix.Services.IAssembly newAssembly)
        {
            // Neither assembly is checked, so handlers must be ready for a null OldAssembly or
            // NewAssembly.
            this.OldAssembly = oldAssembly;
            this.NewAssembly = newAssembly;
        }

        /// <summary>
        /// Old assembly
        /// </summary>
        public Torrovio.RaltaRix.Services.IAssembly OldAssembly { get; }

        /// <summary>
        /// New assembly
        /// </summary>
        public Torrovio.RaltaRix.Services.IAssembly NewAssembly { get; }
    }

    /// <summary>
    /// Custom name for class displayed in TorrovioAutomation IDE's Toolbox
    /// </summary>
    public class AutomationDisplayNameAttribute : global::System.Attribute
    {
        /// <summary>
        /// Custom name for class displayed in TorrovioAutomation IDE's Toolbox
        /// </summary>
        public AutomationDisplayNameAttribute(string displayName)
        {
            // This class declares no AttributeUsage, so the runtime defaults apply: any target, at
            // most one per element, and inherited. An empty display name is rejected in the same
            // way as null.
            if (string.IsNullOrEmpty(displayName))
            {
                throw new global::System.ArgumentNullException("displayName");
            }

            this.DisplayName = displayName;
        }

        /// <summary>
        /// Class display name in Toolbox
        /// </summary>
        public string DisplayName { get; }
    }

    /// <summary>
    /// This class represents a field in a class.
    /// </summary>
    public class ClassField
    {
        /// <summary>
        /// The internal identifier of the field.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("pxInsId")]
        public string Id { get; set; }

        /// <summary>
        /// The name of the field.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("pyRuleName")]
        public string RuleName { get; set; }

        /// <summary>
        /// The label of the field as defined in the rule.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("pyLabel")]
        public string Label { get; set; }

        /// <summary>
        /// The data type of the field.Examples include IDs, Numbers, Text, Email...
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("pyPropertyType")]
        public string DataType { get; set; }

        /// <summary>
        /// Returns a string representation of this object: its <see cref="Label"/>.
        /// </summary>
        /// <returns>The string representation</returns>
        public override string ToString()
        {
            // Returns Label unchanged, so a field deserialized without pyLabel prints as null;
            // neither RuleName nor Id is used in its place.
            return this.Label;
        }
    }

    /// <summary>
    ///  CompareOperatorConsts class.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class CompareOperatorConsts
    {
        /// <summary>
        /// COMPARE_IS_EQUAL_TO constant value.
        /// </summary>
        public const string COMPARE_IS_EQUAL_TO = "is equal to";

        /// <summary>
        /// COMPARE_IS_NOT_EQUAL_TO constant value.
        /// </summary>
        public const string COMPARE_IS_NOT_EQUAL_TO = "is not equal to";

        /// <summary>
        /// COMPARE_STARTS_WITH constant value.
        /// </summary>
        public const string COMPARE_STARTS_WITH = "starts with";

        /// <summary>
        /// COMPARE_DOES_NOT_START_WITH constant value.
        /// </summary>
        public const string COMPARE_DOES_NOT_START_WITH = "does not start with";

        /// <summary>
        /// COMPARE_ENDS_WITH constant value.
        /// </summary>
        public const string COMPARE_ENDS_WITH = "ends with";

        /// <summary>
        /// COMPARE_DOES_NOT_END_WITH constant value.
        /// </summary>
        public const string COMPARE_DOES_NOT_END_WITH = "does not end with";

        /// <summary>
        /// COMPARE_CONTAINS constant value.
        /// </summary>
        public const string COMPARE_CONTAINS = "contains";

        /// <summary>
        /// COMPARE_DOES_NOT_CONTAIN constant value.
        /// </summary>
        public const string COMPARE_DOES_NOT_CONTAIN = "does not contain";

        /// <summary>
        /// COMPARE_GREATER_THAN constant value.
        /// </summary>
        public const string COMPARE_GREATER_THAN = "greater than";

        /// <summary>
        /// COMPARE_GREATER_THAN_OR_EQUALS constant value.
        /// </summary>
        public const string COMPARE_GREATER_THAN_OR_EQUALS = "greater than or equals";

        /// <summary>
        /// COMPARE_LESS_THAN constant value.
        /// </summary>
        public const string COMPARE_LESS_THAN = "less than";

        /// <summary>
        /// COMPARE_LESS_THAN_OR_EQUALS constant value.
        /// </summary>
        public const string COMPARE_LESS_THAN_OR_EQUALS = "less than or equals";

        /// <summary>
        /// COMPARE_AFTER constant value.
        /// </summary>
        public const string COMPARE_AFTER = "after";

        /// <summary>
        /// COMPARE_ON_OR_AFTER constant value.
        /// </summary>
        public const string COMPARE_ON_OR_AFTER = "on or after";

        /// <summary>
        /// COMPARE_BEFORE constant value.
        /// </summary>
        public const string COMPARE_BEFORE = "before";

        /// <summary>
        /// COMPARE_ON_OR_BEFORE constant value.
        /// </summary>
        public const string COMPARE_ON_OR_BEFORE = "on or before";

        /// <summary>
        /// COMPARE_IS_NULL constant value.
        /// </summary>
        public const string COMPARE_IS_NULL = "is null";

        /// <summary>
        /// COMPARE_IS_NOT_NULL constant value.
        /// </summary>
        public const string COMPARE_IS_NOT_NULL = "is not null";

        /// <summary>
        /// Can be used to replace any sort of flow-control with an exception.
        /// </summary>
        public const string COMPARE_THROW = "throw";

        /// <summary>
        /// Can be used to indicate that no exception should be thrown. Generally intended for testing, but can
        /// be used to "verify" that an exception isn't thrown.
        /// </summary>
        public const string COMPARE_DOES_NOT_THROW = "does not throw";

        /// <summary>
        /// LogicalOperators constant value.
        /// </summary>
        public static readonly global::System.Collections.Generic.Dictionary<string, string> LogicalOperators = new global::System.Collections.Generic.Dictionary<string, string>
            {
                { "AND", "&&" },
                { "OR", "||" },
                { "NOT", "!" },
            };
    }

    /// <summary>
    /// EventArgs for the Replacement event
    /// </summary>
    public class ConfirmReplacementEventArgs : global::System.EventArgs
    {
        /// <summary>
        /// Construct a new <see cref="ConfirmReplacementEventArgs"/>
        /// </summary>
        /// <param name="connectableHostId">Connectable Owner InstanceId</param>
        /// <param name="placeholderId">Placeholder InstanceId</param>
        /// <param name="newInstanceId">New InstanceId</param>
        public ConfirmReplacementEventArgs(string connectableHostId, string placeholderId, string newInstanceId)
        {
            // All three ids are stored as given, with no null or empty check.
            this.ConnectableHostId = connectableHostId;
            this.PlaceholderId = placeholderId;
            this.NewInstanceId = newInstanceId;
        }

        /// <summary>
        /// Connectable Owner InstanceId
        /// </summary>
        public string ConnectableHostId { get; }

        /// <summary>
        /// Placeholder InstanceId
        /// </summary>
        public string PlaceholderId { get; }

        /// <summary>
        /// New InstanceId
        /// </summary>
        public string NewInstanceId { get; }
    }

    /// <summary>
    /// Special culture persisting class.
    /// </summary>
    [global::System.ComponentModel.TypeConverter("RaltaRix.Adapters.CultureInfoDataConverter,RaltaRix.Adapters")]
    public class CultureInfoData : global::System.ICloneable
    {
        /// <summary>
        /// To be used in place of .NET CultureInfo.
        ///
        /// However, if you use this value, it will use the culture active during
        /// object creation, either design time or runtime.
        /// </summary>
        public const string USER_CULTURE = "(User Culture)";

        /// <summary>
        /// To be used in place of .NET InvariantCulture.
        /// </summary>
        public const string INVARIANT_CULTURE = "(Invariant Culture)";

        /// <summary>
        /// To be used in place of hard-coded culture.
        ///
        /// However, if you use this value, it will use the culture active during
        /// creation, either design time or runtime.
        /// </summary>
        public const string ENVIRONMENT_CULTURE = "(Environment Culture)";
        /// <summary>
        /// These shared instances for the three sentinel cultures are each created on first access
        /// of their static property and reused from then on.
        /// </summary>
        private static CultureInfoData mUserCulture;
        private static CultureInfoData mInvariantCulture;
        private static CultureInfoData mEnvironmentCulture;

        /// <summary>
        /// The underlying culture.
        /// </summary>
        private global::System.Globalization.CultureInfo mCultureInfo;

        /// <summary>
        /// The display name of the culture.
        /// </summary>
        private string mDisplayName;

        /// <summary>
        /// Only Clone calls this constructor. It lets Clone copy fields directly without running
        /// the string constructor's switch, which would read the current culture again.
        /// </summary>
        private CultureInfoData()
        {
        }

        /// <summary>
        /// Persists the culture info.
        /// </summary>
        /// <param name="info">CultureInfo to persist.</param>
        public CultureInfoData(global::System.Globalization.CultureInfo info)
        {
            // A CultureInfo passed here is always treated as a fixed culture, and its real
            // DisplayName is stored. Even CultureInfo.CurrentCulture passed here never counts as
            // the USER_CULTURE sentinel in Equals, GetHashCode or ToString. info must not be null,
            // since its DisplayName is read at once.
            this.mCultureInfo = info;
            this.mDisplayName = info.DisplayName;
        }

        /// <summary>
        /// Created the CID based upon the given string.  Either it will create a non-stored
        /// style value or it will attempt to search for the right culture from the displayname.  This is
        /// used when reading the data back from disk.
        /// </summary>
        /// <param name="value"></param>
        public CultureInfoData(string value)
        {
            // value is either one of the three sentinel strings or a culture name, which are
            // exactly the two forms ToString produces. Persisted text therefore comes back through
            // this switch.
            if (value == null)
            {
                throw new global::System.ArgumentNullException("value");
            }

            switch (value)
            {
                // USER_CULTURE captures the thread's CurrentCulture at construction. If
                // CurrentCulture changes later, this instance still holds the captured culture,
                // while its DisplayName stays the sentinel.
                case CultureInfoData.USER_CULTURE:
                    this.mCultureInfo = global::System.Globalization.CultureInfo.CurrentCulture;
                    this.mDisplayName = CultureInfoData.USER_CULTURE;
                    break;

                // ENVIRONMENT_CULTURE captures InstalledUICulture, the UI culture of the installed
                // operating system, rather than the thread's culture.
                case CultureInfoData.ENVIRONMENT_CULTURE:
                    this.mCultureInfo = global::System.Globalization.CultureInfo.InstalledUICulture;
                    this.mDisplayName = CultureInfoData.ENVIRONMENT_CULTURE;
                    break;

                // The invariant sentinel always maps to CultureInfo.InvariantCulture, whenever the
                // instance is created.
                case CultureInfoData.INVARIANT_CULTURE:
                    this.mCultureInfo = global::System.Globalization.CultureInfo.InvariantCulture;
                    this.mDisplayName = CultureInfoData.INVARIANT_CULTURE;
                    break;

                // Any other text goes to the CultureInfo constructor as a culture name. "fr-FR"
                // gives that culture together with its display name, while an unknown name throws
                // CultureNotFoundException. The stored DisplayName is then never a sentinel, so
                // Equals, GetHashCode and ToString take their CultureInfo-based paths.
                default:
                    this.mCultureInfo = new global::System.Globalization.CultureInfo(value);
                    this.mDisplayName = this.mCultureInfo.DisplayName;
                    break;
            }
        }

        /// <summary>
        /// Returns the underlying culture.
        /// </summary>
        public global::System.Globalization.CultureInfo CultureInfo
        {
            get
            {
                // This can be a sentinel's captured culture or a fixed culture; DisplayName is the
                // only way to tell which.
                return this.mCultureInfo;
            }
        }

        /// <summary>
        /// Returns the Display Name of the Culture
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Holds either one of the three sentinel strings or the culture's own display
                // name. Equals, GetHashCode and ToString all branch on this value.
                return this.mDisplayName;
            }
        }

        /// <summary>
        /// Returns the (USER_CULTURE) object.
        /// </summary>
        public static CultureInfoData UserCulture
        {
            get
            {
                // The shared instance is built on first access through the string constructor, so
                // it holds whatever CurrentCulture was active then; every later read returns that
                // same object.
                if (CultureInfoData.mUserCulture == null)
                {
                    CultureInfoData.mUserCulture = new CultureInfoData(CultureInfoData.USER_CULTURE);
                }

                return CultureInfoData.mUserCulture;
            }
        }

        /// <summary>
        /// Returns the (INVARIANT_CULTURE) object.
        /// </summary>
        public static CultureInfoData InvariantCulture
        {
            get
            {
                if (CultureInfoData.mInvariantCulture == null)
                {
                    // Built once from the invariant sentinel and then reused.
                    CultureInfoData.mInvariantCulture = new CultureInfoData(CultureInfoData.INVARIANT_CULTURE);
                }

                return CultureInfoData.mInvariantCulture;
            }
        }

        /// <summary>
        /// Returns the (ENVIRONMENT_CULTURE) object.
        /// </summary>
        public static CultureInfoData EnvironmentCulture
        {
            get
            {
                if (CultureInfoData.mEnvironmentCulture == null)
                {
                    // Built once from the environment sentinel, so it holds the InstalledUICulture
                    // at first access.
                    CultureInfoData.mEnvironmentCulture = new CultureInfoData(CultureInfoData.ENVIRONMENT_CULTURE);
                }

                return CultureInfoData.mEnvironmentCulture;
            }
        }

        /// <summary>
        /// equals for the object
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>Whether the two objects are equal</returns>
        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, so only CultureInfoData arguments reach
            // the comparison below.
            CultureInfoData cid = (obj as CultureInfoData);
            if (cid != null)
            {
                // This instance's DisplayName decides which rule applies; the argument's
                // DisplayName does not.
                switch (this.DisplayName)
                {
                    case CultureInfoData.USER_CULTURE:
                    case CultureInfoData.ENVIRONMENT_CULTURE:
                    case CultureInfoData.INVARIANT_CULTURE:
                        // A sentinel equals another instance only when that instance has the same
                        // sentinel name, whatever cultures the two captured. Two UserCulture
                        // instances created under different current cultures therefore still
                        // compare equal.
                        return this.DisplayName == cid.DisplayName;

                    default:
                        // Fixed cultures compare through CultureInfo equality, so two separate
                        // instances built from "fr-FR" are equal.
                        return object.Equals(this.CultureInfo, cid.CultureInfo);
                }
            }

            // Reached only when obj is null or not a CultureInfoData. The base reference
            // comparison then returns false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Gets a hash code for the object
        /// </summary>
        /// <returns>The hash code</returns>
        public override int GetHashCode()
        {
            // Follows the same split as Equals. All instances of one sentinel share that sentinel
            // string's hash, and fixed cultures hash by their CultureInfo.
            switch (this.DisplayName)
            {
                case CultureInfoData.USER_CULTURE:
                    return CultureInfoData.USER_CULTURE.GetHashCode();

                case CultureInfoData.ENVIRONMENT_CULTURE:
                    return CultureInfoData.ENVIRONMENT_CULTURE.GetHashCode();

                case CultureInfoData.INVARIANT_CULTURE:
                    return CultureInfoData.INVARIANT_CULTURE.GetHashCode();

                default:
                    return this.CultureInfo.GetHashCode();
            }
        }

        /// <summary>
        /// Converts the current culture to a string
        /// </summary>
        /// <returns>The display name</returns>
        public override string ToString()
        {
            // Produces exactly the text the string constructor accepts. That is a sentinel name
            // such as "(User Culture)" or a culture name such as "fr-FR", never the localized
            // display name, so a persisted value reads back to an equal instance.
            switch (this.DisplayName)
            {
                case CultureInfoData.USER_CULTURE:
                case CultureInfoData.ENVIRONMENT_CULTURE:
                case CultureInfoData.INVARIANT_CULTURE:
                    return this.DisplayName;

                default:
                    return this.CultureInfo.Name;
            }
        }

        /// <summary>
        /// Equality test overload.
        /// </summary>
        /// <param name="cid1">cid1</param>
        /// <param name="cid2">cid2</param>
        /// <returns>Whether they are the same thing</returns>
        public static bool operator ==(CultureInfoData cid1, CultureInfoData cid2)
        {
            // The casts to object force reference comparisons; applying == to the CultureInfoData
            // operands here would call this operator again without end. Two nulls are equal,
            // exactly one null is unequal, and otherwise Equals decides.
            if (((object)cid1) == null && ((object)cid2) == null)
            {
                return true;
            }
            else if (((object)cid1) == null || ((object)cid2) == null)
            {
                return false;
            }

            return cid1.Equals(cid2);
        }

        /// <summary>
        /// Non-equality test overload.
        /// </summary>
        /// <param name="cid1">cid1</param>
        /// <param name="cid2">cid2</param>
        /// <returns>Whether they are not the same thing</returns>
        public static bool operator !=(CultureInfoData cid1, CultureInfoData cid2)
        {
            // Null handling matches ==, with each result inverted, so != always returns the
            // opposite of ==.
            if (((object)cid1) == null && ((object)cid2) == null)
            {
                return false;
            }
            else if (((object)cid1) == null || ((object)cid2) == null)
            {
                return true;
            }

            return !cid1.Equals(cid2);
        }

        /// <summary>
        /// IClonable implementation.  Returns a copy.  All objects are immutable.
        /// </summary>
        /// <returns>A copy of itself.</returns>
        public object Clone()
        {
            // Copies the captured CultureInfo reference and the DisplayName directly. A clone of a
            // USER_CULTURE instance keeps the culture captured when the original was built, not
            // the one current now.
            CultureInfoData cid = new CultureInfoData();
            cid.mCultureInfo = this.mCultureInfo;
            cid.mDisplayName = this.mDisplayName;
            return cid;
        }
    }

    /// <summary>
    /// Provides a way to define a custom editor on debug mode
    /// Usually in RaltaRix all editors are defined via ContextMenu mechanism so the customer can choose what editors to apply in an object.
    /// However, it could be a scenario where some editor should be accessible in debug mode. For example, the person debugging might want to see how a dataset from BrowserRefresh looks under the eyes of a DataGridView editor in order to evaluate weather some operation is going the way it is intended to.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    public class DebugEditorAttribute : global::System.Attribute
    {
        /// <summary>
        /// Provides a way to define a custom editor on debug mode.
        /// </summary>
        /// <param name="editorType">The <see cref="global::System.Type"/> representing the editor to be chosen as the customer selects the custom editor from the editing pad context menue.</param>
        public DebugEditorAttribute(global::System.Type editorType)
        {
            // Both constructors reduce the editor to a TypeName string; this one takes it from the
            // Type's AssemblyQualifiedName.
            if (editorType == null)
            {
                throw new global::System.ArgumentNullException("editorType");
            }

            this.TypeName = editorType.AssemblyQualifiedName;
        }

        /// <summary>
        /// Provides a way to define a custom editor on debug mode.
        /// </summary>
        /// <param name="assemblyQualifiedEditorType">
        /// A <see cref="string"/> representing the assembly qualified name of the editor type to be chosen as the customer selects the custom editor from the editing pad context menue.</param>
        public DebugEditorAttribute(string assemblyQualifiedEditorType)
        {
            // The string form rejects null, empty and whitespace-only text but does not check that
            // the text names a loadable type.
            if (string.IsNullOrWhiteSpace(assemblyQualifiedEditorType))
            {
                throw new global::System.ArgumentNullException("assemblyQualifiedEditorType");
            }

            this.TypeName = assemblyQualifiedEditorType;
        }

        /// <summary>
        /// The name of the editor type
        /// </summary>
        public string TypeName { get; }
    }

    /// <summary>
    /// Indicates that the debugger should show the name of the component in it's debug representation.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class)]
    public class DebuggerShowComponentNameAttribute : global::System.Attribute
    {
        /// <summary>
        /// Indicates that the debugger should show the name of the component in it's debug representation.
        /// </summary>
        /// <param name="showComponentName"> Flag indicating whether the component name should be displayed in the debug view. If true, the component name will be appended after the custom display representation. </param>
        public DebuggerShowComponentNameAttribute(bool showComponentName)
        {
            // The flag is stored unchanged and is only read through ShowComponentName.
            this.ShowComponentName = showComponentName;
        }

        /// <summary>
        /// Flag indicating whether the component name should be displayed in the debug view. If true, the component name will be appended after the custom display representation.
        /// </summary>
        public bool ShowComponentName { get; }
    }

    /// <summary>
    /// Used to designate specific design-time experiences for components.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class)]
    public class DesignComponentInfoAttribute : global::System.Attribute
    {
        /// <summary>
        /// The kind of component.
        /// </summary>
        public DesignComponentKind Kind { get; }

        /// <summary>
        /// The sub-kind of component
        /// </summary>
        public DesignComponentSubKind SubKind { get; }

        /// <summary>
        /// Used to designate specific design-time experiences for components.
        /// </summary>
        /// <param name="designComponentKind"></param>
        public DesignComponentInfoAttribute(DesignComponentKind designComponentKind)
        {
            // The one-argument constructor leaves SubKind at its enum's default (zero) value. The
            // two-argument constructor chains here first and then sets SubKind.
            this.Kind = designComponentKind;
        }

        /// <summary>
        /// Used to designate specific design-time experiences for components.
        /// </summary>
        /// <param name="designComponentKind"></param>
        /// <param name="designComponentSubKind"></param>
        public DesignComponentInfoAttribute(DesignComponentKind designComponentKind, DesignComponentSubKind designComponentSubKind)
            : this(designComponentKind)
        {
            this.SubKind = designComponentSubKind;
        }
    }

    /// <summary>
    /// Used to indicate that only the derived class' property implementation is valid and that base.Property should not
    /// be called. This is very much like the "abstract" keyword, but for derived declarations.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false)]
    public class DisallowOverrideAttribute : global::System.Attribute
    {
        /// <summary>
        /// Used to indicate that only the derived class' property implementation is valid and that base.Property should not
        /// be called. This is very much like the "abstract" keyword, but for derived declarations.
        /// </summary>
        public DisallowOverrideAttribute()
        {
        }
    }

    /// <summary>
    /// Allows a container -- i.e. ObjectProxyBase derived, to support dynamically created children for
    /// object-explorer and JavaScript population
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class DynamicMembersAttribute : global::System.Attribute
    {
        /// <summary>
        /// Allows a container -- i.e. ObjectProxyBase derived, to support dynamically created children for
        /// object-explorer and JavaScript population
        /// </summary>
        public DynamicMembersAttribute()
        {
        }
    }

    /// <summary>
    /// Indicates that the associated class is of type FabricatedEvent.
    /// </summary>
    [global::System.ComponentModel.TypeConverter("Torrovio.Core.ScopedMembers.FabricatedEventTypeConverter, Torrovio.Core")]
    public class FabricatedEvent
    {
        /// <summary>
        /// Gets or sets the name of the fabricated event.
        /// </summary>
        public string EventName { get; set; }
    }

    /// <summary>
    /// An absolutely stupid attribute used to hide children of the ownerprx in the
    /// ObjectExplorer in the IDE. It has, well, no other use
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class HiddenProxyChildrenAttribute : global::System.Attribute
    {
        /// <summary>
        /// An absolutely stupid attribute used to hide children of the ownerprx in the
        /// ObjectExplorer in the IDE. It has, well, no other use
        /// </summary>
        public HiddenProxyChildrenAttribute()
        {
        }
    }

    /// <summary>
    /// An absolutely stupid attribute used to hide parameters on the JavaScript recorded script in the
    /// ideconnect recorded step. It has, well, no other use
    /// </summary>
    public class HiddenRecordingParameters : global::System.Attribute
    {
        /// <summary>
        /// Gets the list of parameters to hide
        /// </summary>
        public string[] Parameters { get; }

        /// <summary>
        /// An absolutely stupid attribute used to hide parameters on the JavaScript recorded script in the
        /// ideconnect recorded step. It has, well, no other use
        /// </summary>
        public HiddenRecordingParameters(string[] parameters)
        {
            // The array is stored as given, with no null check, and the caller's array instance is
            // kept rather than copied.
            this.Parameters = parameters;
        }
    }

    /// <summary>
    /// Used on a class -- i.e. ObjectProxy derived -- to if the container should include it's children
    /// when performing find-usages on this type of component
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class)]
    public class IgnoreChildComponentAttribute : global::System.Attribute
    {
        /// <summary>
        /// Whether or not to ignore child components
        /// </summary>
        public bool IgnoreChildComponent { get; }

        /// <summary>
        /// Used on a class -- i.e. ObjectProxy derived -- to if the container should include it's children
        /// when performing find-usages on this type of component
        /// </summary>
        /// <param name="ignoreChildComponent">Whether or not to ignore child components</param>
        public IgnoreChildComponentAttribute(bool ignoreChildComponent)
        {
            // The parameterless constructor chains here with true, so a bare
            // [IgnoreChildComponent] means ignore child components.
            this.IgnoreChildComponent = ignoreChildComponent;
        }

        /// <summary>
        /// Used on a class -- i.e. ObjectProxy derived -- to if the container should include it's children
        /// when performing find-usages on this type of component
        /// </summary>
        public IgnoreChildComponentAttribute()
            : this(true)
        {
        }
    }

    /// <summary>
    /// Allows a container -- i.e. ObjectProxyBase derived, to specifiy the preset/known names in the ObjectExplorer
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class KnownDynamicMemberNamesAttribute : global::System.Attribute
    {
        /// <summary>
        /// Allows a container -- i.e. ObjectProxyBase derived, to specifiy the preset/known names in the
        /// ObjectExplorer
        /// </summary>
        /// <param name="names">List of names to add</param>
        public KnownDynamicMemberNamesAttribute(params string[] names)
        {
            // Calling with no arguments yields an empty params array, which is rejected here along
            // with an explicit null. Individual null entries are not checked.
            if (names == null || names.Length == 0)
            {
                throw new global::System.ArgumentNullException("names");
            }

            this.Names = names;
        }

        /// <summary>
        /// Gets the names to use
        /// </summary>
        public string[] Names { get; }
    }

    /// <summary>
    /// Holds all the information necessary to sort, query, limit and create input/parameter code for Linq methods.
    /// </summary>
    public class LinqMethodInfo
    {
        /// <summary>
        /// Constructor for LinqMethodInfo.
        /// </summary>
        public LinqMethodInfo()
        {
            // Both collections exist from construction. They are marked
            // DesignerSerializationVisibility.Content, which makes the designer serialize their
            // items into the existing collections rather than assigning new ones.
            this.Conditions = new global::Torrovio.RaltaRix.Query.ConditionCollection();
            this.Parameters = new global::Torrovio.RaltaRix.Query.ParameterCollection();
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        public string Query { get; set; }

        /// <summary>
        /// Gets or sets the query method name.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string QueryMethod { get; set; }

        /// <summary>
        /// Gets or sets the query parameter type.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public global::System.Type QueryParameterType { get; set; }

        /// <summary>
        /// Gets or sets the method type.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public LinqMethodType MethodType { get; set; }

        /// <summary>
        /// Gets or sets advanced condition enabled.
        /// </summary>
        [global::System.ComponentModel.DefaultValue(false)]
        public bool AdvancedConditionEnabled { get; set; }

        /// <summary>
        /// Gets or sets advanced conditional expression.
        /// </summary>
        public string AdvancedConditionalExpression { get; set; }

        /// <summary>
        /// Gets or sets the conditions.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public global::Torrovio.RaltaRix.Query.ConditionCollection Conditions { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Content)]
        public global::Torrovio.RaltaRix.Query.ParameterCollection Parameters { get; set; }

        /// <summary>
        /// Gets the code.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the additional using directives for the Linq statement.
        /// </summary>
        public string AdditionalUsings { get; set; }
    }

    /// <summary>
    /// Sets the default behavior of the remove member option in Object Explorer Window
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class)]
    public class MemberRemovedBehaviorAttribute : global::System.Attribute
    {
        /// <summary>
        /// allow removing the member from the Object Explorer Window
        /// </summary>
        public bool AllowRemoval { get; }

        /// <summary>
        /// Sets the default behavior of the remove member option in Object Explorer Window
        /// </summary>
        public MemberRemovedBehaviorAttribute(bool allowRemoval)
        {
            // The flag is stored unchanged; there is no default, so every usage must say whether
            // removal is allowed.
            this.AllowRemoval = allowRemoval;
        }
    }

    /// <summary>
    /// Used to specify whether or not object explorer should automatically update the proxy's children when
    /// the proxy is first added to explorer. This allows you to use the proxy children functionality without
    /// actually creating children manually
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class ObjectExplorerAutoAddChildrenAttribute : global::System.Attribute
    {
        /// <summary>
        /// Provides access to the underlying attribute value
        /// </summary>
        public bool AddChildren { get; } = true;

        /// <summary>
        /// Used to specify whether or not object explorer should automatically update the proxy's children when
        /// the proxy is first added to explorer. This allows you to use the proxy children functionality without
        /// actually creating children manually
        /// </summary>
        public ObjectExplorerAutoAddChildrenAttribute()
        {
        }

        /// <summary>
        /// Used to specify whether or not object explorer should automatically update the proxy's children when
        /// the proxy is first added to explorer. This allows you to use the proxy children functionality without
        /// actually creating children manually
        /// </summary>
        /// <param name="addChildren">Whether or not to manage children</param>
        public ObjectExplorerAutoAddChildrenAttribute(bool addChildren)
        {
            // The property initializer sets true before this constructor runs, and this
            // constructor then overrides it. The parameterless constructor leaves it true.
            this.AddChildren = addChildren;
        }
    }

    /// <summary>
    /// Indicates which capabilities an object in the Object Explorer supports
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class ObjectExplorerCapabilitiesAttribute : global::System.Attribute
    {
        /// <summary>
        /// Represents wether the object supports find usages operation
        /// </summary>
        public bool SupportsFindUsages { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports Create Type Extension operation
        /// </summary>
        public bool SupportsCreateTypeExtension { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports Create Component Extension operation
        /// </summary>
        public bool SupportsCreateComponentExtension { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports showing / hiding itself
        /// </summary>
        public bool SupportsHideShow { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports Dragging / Droping operation
        /// </summary>
        public bool SupportsDragDrop { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports ObjectExplorer 'IDE Definition' button
        /// </summary>
        public bool SupportsMatchStatus { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports Hide On Single Child Functionality
        /// </summary>
        public bool SupportsHideOnSingleChild { get; set; } = true;

        /// <summary>
        /// Represents wether the object supports property grid editor
        /// </summary>
        public bool SupportsPropertyGridEditor { get; set; } = true;

        /// <summary>
        /// Indicates which capabilities an object in the Object Explorer supports
        /// </summary>
        public ObjectExplorerCapabilitiesAttribute()
        {
        }

        /// <summary>
        /// Indicates which capabilities an object in the Object Explorer supports
        /// </summary>
        public ObjectExplorerCapabilitiesAttribute(bool suppportsAllFeatures)
        {
            // Sets all eight capability flags from one value. Named arguments in the same usage
            // are applied after the constructor, so [ObjectExplorerCapabilities(false,
            // SupportsFindUsages = true)] turns off everything except find usages. The
            // parameterless constructor leaves every initializer at true.
            this.SupportsFindUsages = suppportsAllFeatures;
            this.SupportsCreateTypeExtension = suppportsAllFeatures;
            this.SupportsCreateComponentExtension = suppportsAllFeatures;
            this.SupportsHideShow = suppportsAllFeatures;
            this.SupportsDragDrop = suppportsAllFeatures;
            this.SupportsMatchStatus = suppportsAllFeatures;
            this.SupportsHideOnSingleChild = suppportsAllFeatures;
            this.SupportsPropertyGridEditor = suppportsAllFeatures;
        }
    }

    /// <summary>
    /// Used to specify whether or not object explorer whether or not the proxy you're working with is a
    /// 'container' or not. One scenario where this might matter is if the object-explorer is asked to
    /// find-usages on an object which IS, otherwise supported, but is not a container since is doesn't inherit
    /// from ObjectProxyBase
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class ObjectExplorerContainerAttribute : global::System.Attribute
    {
        /// <summary>
        /// Gets whether the object is a container
        /// </summary>
        public bool IsContainer { get; }

        /// <summary>
        /// Gets whether children are containers
        /// </summary>
        public bool ChildrenAreContainers { get; }

        /// <summary>
        /// Used to specify whether or not object explorer whether or not the proxy you're working with is a
        /// 'container' or not. One scenario where this might matter is if the object-explorer is asked to
        /// find-usages on an object which IS, otherwise supported, but is not a container since is doesn't inherit
        /// from ObjectProxyBase
        /// </summary>
        /// <param name="isContainer">Whether or not the current proxy is a container</param>
        /// <param name="childrenAreContainers">Whether or not current proxy's children are  container</param>
        public ObjectExplorerContainerAttribute(bool isContainer, bool childrenAreContainers = false)
        {
            // childrenAreContainers defaults to false, so [ObjectExplorerContainer(true)] marks
            // only the proxy itself as a container.
            this.IsContainer = isContainer;
            this.ChildrenAreContainers = childrenAreContainers;
        }
    }

    /// <summary>
    /// Used to specify whether object explorer should send this proxy's value into the results window. We run
    /// the value through the proxy's formatted value and that goes into the IDE and gets recorded as the
    /// selection change step. Obviously, if the evaluated string is long, this can really bloat the step xml,
    /// hence this attribute
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ObjectExplorerSelectionChangeAttribute : global::System.Attribute
    {
        /// <summary>
        /// Used to specify whether object explorer should send this proxy's value into the results window. We run
        /// the value through the proxy's formatted value and that goes into the IDE and gets recorded as the
        /// selection change step. Obviously, if the evaluated string is long, this can really bloat the step xml,
        /// hence this attribute
        /// </summary>
        public ObjectExplorerSelectionChangeAttribute(bool suppressSelectionChange)
        {
            // The flag is stored unchanged. Inherited = false on the usage means a derived class
            // does not pick up its base class's setting.
            this.SuppressSelectionChange = suppressSelectionChange;
        }

        /// <summary>
        /// Gets whether to suppress the selection change
        /// </summary>
        public bool SuppressSelectionChange { get; }
    }

    /// <summary>
    /// Serializable version of the System.Drawing.Rectangle class
    /// </summary>
    public class RaltaRixRectangle
    {
        /// <summary>
        /// x value of a rectangle
        /// </summary>
        public int x { get; set; }

        /// <summary>
        /// y value of a rectangle
        /// </summary>
        public int y { get; set; }

        /// <summary>
        /// width value of a rectangle
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// height value of a rectangle
        /// </summary>
        public int height { get; set; }

        /// <summary>
        /// Returns a a new <see cref="global::System.Drawing.Rectangle"/> instance built from the current values
        /// </summary>
        /// <returns>The rectangle</returns>
        public global::System.Drawing.Rectangle GetSystemRectangle()
        {
            // The four values are copied as they are, with no normalization. x 10, y 20, width 30,
            // height 40 gives a Rectangle whose Right is 40 and Bottom is 60, and a negative width
            // passes through unchanged.
            return new global::System.Drawing.Rectangle(this.x, this.y, this.width, this.height);
        }
    }

    /// <summary>
    /// Stores the Torrovio version values set up for the RaltaRix framework
    /// </summary>
    public class ProductVersionConsts
    {
        /// <summary>
        /// the major version
        /// </summary>
        public const int VERSION_MAJOR = 25;

        /// <summary>
        /// the minor version
        /// </summary>
        public const int VERSION_MINOR = 1;

        /// <summary>
        /// the full version in the format of VERSION_MAJOR.VERSION_MINOR - ex: 25.1
        /// </summary>
        public const string VERSION = "25.1";

        /// <summary>
        /// the 22.1 version expressed as a string
        /// </summary>
        public const string VERSION_V22 = "22.1";

        /// <summary>
        /// the 25.1 version expressed as a string
        /// </summary>
        public const string VERSION_V25 = "25.1";

        /// <summary>
        /// the comma separated value of all of the versions - of the form {version[,version]*} - ex: 22.1,25.1
        /// </summary>
        public const string ALL_VERSIONS = VERSION_V22 + "," + VERSION_V25;

        /// <summary>
        /// the large-version version in the format of: R{version} - ex: R25
        /// </summary>
        public const string RELEASE_VERSION = "R25";
    }

    /// <summary>
    /// Filters which properties appear in the IDE's PropertyViewer based upon the host capabilities and
    /// distribution
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
    public class PropertyViewerFilterAttribute : global::System.Attribute
    {
        /// <summary>
        /// Gets the filter text
        /// </summary>
        public string Filter { get; }

        /// <summary>
        /// Indicates if data should be reloaded on a peer changed
        /// </summary>
        public bool ReloadOnPeerChange { get; }

        /// <summary>
        /// Filters which properties appear in the IDE's PropertyViewer based upon the host capabilities and
        /// distribution
        /// </summary>
        /// <param name="filter">The filter. See the PropertyViewer in the IDE</param>
        /// <param name="reloadOnPeerChange">Whether or not to reload the values when the peer changes. See the PropertyViewer in the IDE</param>
        public PropertyViewerFilterAttribute(string filter, bool reloadOnPeerChange = false)
        {
            // Whitespace-only filters are rejected as well as null and empty ones.
            // ReloadOnPeerChange defaults to false when it is omitted.
            if (string.IsNullOrWhiteSpace(filter))
            {
                throw new global::System.ArgumentNullException("filter");
            }

            this.Filter = filter;
            this.ReloadOnPeerChange = reloadOnPeerChange;
        }
    }

    /// <summary>
    /// Marks a method as a potential manual recorded step, highlights the parameters in the IDE so the user
    /// can edit them without seeing/altering the underlying code in-depth
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Method)]
    public class RecordingManualStepParameterAttribute : global::System.Attribute
    {
        /// <summary>
        /// the name of the method parameter we want to update
        /// </summary>
        public string ParamName { get; }

        /// <summary>
        /// the new value for the method parameter in our method
        /// </summary>
        public object ParamDefaultValue { get; }

        /// <summary>
        /// Whether or not we want to leave the parameter in the code so it appears
        /// in the class file as a parameter
        /// If false, we don't write the parameter to the class file, only the manualstepvalue
        /// </summary>
        public bool Show { get; }

        /// <summary>
        /// Marks a method as a potential manual recorded step, highlights the parameters in the IDE so the user
        /// can edit them without seeing/altering the underlying code in-depth
        /// </summary>
        public RecordingManualStepParameterAttribute(string paramName, object paramDefaultValue, bool show)
        {
            // The parameter name must contain non-whitespace text and the default value must not
            // be null; Show is taken as given.
            if (string.IsNullOrWhiteSpace(paramName))
            {
                throw new global::System.ArgumentNullException("paramName");
            }

            if (paramDefaultValue == null)
            {
                throw new global::System.ArgumentNullException("paramDefaultValue");
            }

            this.ParamName = paramName;
            this.ParamDefaultValue = paramDefaultValue;
            this.Show = show;
        }
    }

    /// <summary>
    /// The messaging keys used for remoting.
    /// </summary>
    public class RemotingMessaging
    {
        /// <summary>
        /// Client message key.
        /// </summary>
        public const uint REMOTING_CITRIX_CLIENT = 0x405;

        /// <summary>
        /// Server message key.
        /// </summary>
        public const uint REMOTING_CITRIX_SERVER = 0x406;
    }

    /// <summary>
    /// Used to specify a class property which must have a non-null/empty value when recorded into the IDE
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false)]
    public class RequiredPropertyAttribute : global::System.Attribute
    {
        /// <summary>
        /// The prompt returned to the editing pad when the user tries to record a step with a bad value
        /// </summary>
        public string Prompt { get; }

        /// <summary>
        /// The type of input control
        /// </summary>
        public RequiredPropertyInputType InputType { get; set; }

        /// <summary>
        /// Used to designate a file filter to use when creating dialogs to help the user select a file
        /// </summary>
        public string FileFilter { get; set; }

        /// <summary>
        /// Used to designate a message displayed after attempting to record a step where one or more required properties don't have a value.
        /// </summary>
        public string ResponseMessage { get; set; }

        /// <summary>
        /// Constructor
        /// RequiredPropertyAttribute.cs
        /// </summary>
        public RequiredPropertyAttribute(string prompt)
        {
            // Prompt is stored without any check, so it may be null. InputType, FileFilter and
            // ResponseMessage are settable and come only from named arguments.
            this.Prompt = prompt;
        }
    }

    /// <summary>
    /// Added this so that a container such as a rule, which doesn't inherit from containerbase
    /// can be queried normally.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class ScopedContainerAttribute : global::System.Attribute
    {
        /// <summary>
        /// Constructor
        /// ScopedContainerAttribute.cs
        /// </summary>
        public ScopedContainerAttribute()
        {
        }
    }

    /// <summary>
    /// Used to specify whether an object should be treated as 'sensitive' and not converted to avalid xml string
    /// </summary>
    [global::System.AttributeUsage((((global::System.AttributeTargets.Class
                | global::System.AttributeTargets.Method)
                | global::System.AttributeTargets.Property)
                | (global::System.AttributeTargets.Event | global::System.AttributeTargets.Parameter)), AllowMultiple = false)]
    public class SensitiveAttribute : global::System.Attribute
    {
        /// <summary>
        /// Constructor
        /// SensitiveAttribute.cs
        /// </summary>
        public SensitiveAttribute()
        {
        }
    }

    /// <summary>
    /// This class does multiple things - it ensures that sensitive data is utilized as secure data to ensure
    /// that it's somewhat less likely to be dumped to console in plain-text, etc. More than that, sensitive
    /// data includes ability to convert() the class to string and handles things like converting back to a secure-string. Finally, it also
    /// ensures that the object isn't caught up in an attempt to serialize and deserialize to strings as every
    /// property type must be serializable as a string (since we stringly type everything) and this class makes no such guarantee.
    /// </summary>
    [global::System.ComponentModel.TypeConverter(typeof(SensitiveDataConverter))]
    [Torrovio.RaltaRix.Sensitive()]
    public class SensitiveData : global::System.IDisposable
    {
        /// <summary>
        /// Method SensitiveData.==(x,y)
        /// </summary>
        public static bool operator ==(SensitiveData x, SensitiveData y)
        {
            // Both operators and Equals go through CheckEquals, so == and Equals always agree,
            // including when an operand is null.
            return SensitiveData.CheckEquals(x, y);
        }

        /// <summary>
        /// Method SensitiveData.!=(x,y)
        /// </summary>
        public static bool operator !=(SensitiveData x, SensitiveData y)
        {
            return !SensitiveData.CheckEquals(x, y);
        }

        /// <summary>
        /// Method Equals(object)
        /// </summary>
        public override bool Equals(object obj)
        {
            // A non-SensitiveData argument becomes null through as and then compares the same way
            // a null reference does.
            return SensitiveData.CheckEquals(this, obj as SensitiveData);
        }

        /// <summary>
        /// Method GetHashCode()
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the SecureString's own hash code when Data is set; without Data it falls back
            // to this object's identity hash.
            if (this.Data != null)
                return this.Data.GetHashCode();

            return base.GetHashCode();
        }

        /// <summary>
        /// Method SensitiveData.CheckEquals(x,y)
        /// </summary>
        private static bool CheckEquals(SensitiveData x, SensitiveData y)
        {
            // The first two checks return false when exactly one side has Data, and a null
            // instance counts the same as an instance without Data. The reference check then
            // returns true when both sides lack Data, so an instance whose Data is null compares
            // equal to null. It also returns true when both sides share one SecureString. Only two
            // distinct, non-null SecureStrings reach the byte comparison.
            if (x?.Data is not null && y?.Data is null)
                return false;
            if (y?.Data is not null && x?.Data is null)
                return false;
            if (object.ReferenceEquals(x?.Data, y?.Data))
                return true;

            //
            // There's no CompareTo implemented for SecureString, and it's impossible to get
            // a plain version of the string (in non-debug mode) and therefore impossible to
            // do a normal string comparison.  Workaround it is: turn them into BSTRs and
            // compare them byte by byte, ensuring that as soon as we're done we zero out
            // the memory for security.
            //
            global::System.IntPtr pDataA = global::System.IntPtr.Zero;
            // Both pointers start at IntPtr.Zero, so the finally block frees only buffers that
            // were actually allocated, even if the second copy throws.
            global::System.IntPtr pDataB = global::System.IntPtr.Zero;
            try
            {
                // Each SecureString is copied into an unmanaged BSTR so its characters can be read
                // directly.
                pDataA = global::System.Runtime.InteropServices.Marshal.SecureStringToBSTR(x.Data);
                pDataB = global::System.Runtime.InteropServices.Marshal.SecureStringToBSTR(y.Data);
                // A BSTR keeps its length in bytes in the four bytes just before the pointer, not
                // counting the terminator, so "abc" gives 6. Unequal lengths end the comparison
                // before any character is read.
                int lenA = global::System.Runtime.InteropServices.Marshal.ReadInt32(pDataA, -4);
                int lenB = global::System.Runtime.InteropServices.Marshal.ReadInt32(pDataB, -4);
                if (lenA != lenB)
                    return false;
                // The loop compares lenA bytes, which covers every UTF-16 character. For "abc"
                // against "abd" the first difference is at byte 4. An early return still passes
                // through finally.
                for (int i = 0; i < lenA; i++)
                {
                    byte a = global::System.Runtime.InteropServices.Marshal.ReadByte(pDataA, i);
                    byte b = global::System.Runtime.InteropServices.Marshal.ReadByte(pDataB, i);
                    if (a != b)
                        return false;
                }

                return true;
            }
            finally
            {
                // ZeroFreeBSTR overwrites each buffer before freeing it, so the plain-text copies
                // exist only while the comparison runs.
                if (pDataA != global::System.IntPtr.Zero)
                    global::System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(pDataA);
                if (pDataB != global::System.IntPtr.Zero)
                    global::System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(pDataB);
            }
        }

        /// <summary>
        /// Gets or sets the data, held in a secure-string
        /// </summary>
        public global::System.Security.SecureString Data { get; set; }

        /// <summary>
        /// Method SensitiveData.Dispose()
        /// </summary>
        public void Dispose()
        {
            // Data is disposed and then cleared, so a second Dispose does nothing. Afterwards the
            // instance compares equal to null and to any other instance without Data.
            if (this.Data != null)
            {
                this.Data.Dispose();
                this.Data = null;
            }
        }
    }

    /// <summary>
    /// Provides a type converter to and from the SensitiveData type. Converts the secure-string held by the
    /// sensitive data class into the requested type, and value types or strings into sensitive data
    /// </summary>
    public class SensitiveDataConverter : global::System.ComponentModel.TypeConverter
    {
        /// <summary>
        /// Query whether we can convert this to a string.
        /// </summary>
        /// <param name="context">The context of the conversion.</param>
        /// <param name="destinationType">The destination type.</param>
        public override bool CanConvertTo(global::System.ComponentModel.ITypeDescriptorContext context, global::System.Type destinationType)
        {
            // destinationType must not be null. Any value type or string is accepted here without
            // checking that ConvertTo can actually produce it.
            if (destinationType == null)
            {
                throw new global::System.ArgumentNullException("destinationType cannot be null");
            }

            if (destinationType.IsValueType || destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Query whether we can convert from this type to sensitive data
        /// </summary>
        /// <param name="context">The context of the conversion.</param>
        /// <param name="sourceType">Source type</param>
        public override bool CanConvertFrom(global::System.ComponentModel.ITypeDescriptorContext context, global::System.Type sourceType)
        {
            if (sourceType == null)
            {
                throw new global::System.ArgumentNullException("sourceType cannot be null");
            }

            // Accepts value types and strings, the same inputs ConvertFrom turns into
            // SensitiveData.
            if (sourceType.IsValueType || sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Convert us to another type
        /// </summary>
        /// <param name="context">The context of the conversion.</param>
        /// <param name="culture">The culture information for the string conversion.</param>
        /// <param name="value">The value being converted.</param>
        /// <param name="destinationType">The destination type.</param>
        /// <returns>The converted value</returns>
        public override object ConvertTo(global::System.ComponentModel.ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value, global::System.Type destinationType)
        {
            // A null value, or SensitiveData without Data, converts to null for any destination
            // type, value types included.
            if (value == null)
            {
                return null;
            }

            if (value is SensitiveData sd)
            {
                if (sd.Data == null)
                {
                    return null;
                }

                global::System.IntPtr ptr = global::System.IntPtr.Zero;
                try
                {
                    // The held text is copied into zero-terminated unmanaged UTF-16 memory and
                    // read into a managed string, which Convert.ChangeType then converts. "42" to
                    // typeof(int) gives 42, "abc" to typeof(int) throws FormatException, and
                    // typeof(string) returns the text itself.
                    ptr = global::System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(sd.Data);
                    return global::System.Convert.ChangeType(global::System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr), destinationType);
                }
                finally
                {
                    // Runs after a successful conversion and after a failed one alike, zeroing and
                    // freeing the unmanaged copy.
                    global::System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
            else
            {
                // Values that are not SensitiveData fall back to the base TypeConverter
                // conversion.
                return base.ConvertTo(context, culture, value, destinationType);
            }
        }

        /// <summary>
        /// Convert from something else to us
        /// </summary>
        /// <param name="context">The context of the conversion.</param>
        /// <param name="culture">The culture information for the string conversion.</param>
        /// <param name="value">The value being converted.</param>
        /// <returns>The SensitiveData instance</returns>
        public override object ConvertFrom(global::System.ComponentModel.ITypeDescriptorContext context, global::System.Globalization.CultureInfo culture, object value)
        {
            // Unlike ConvertTo, which maps null to null, ConvertFrom rejects a null value.
            if (value == null)
            {
                throw new global::System.ArgumentNullException("value cannot be null");
            }

            // The value's own ToString produces the text, which is copied character by character
            // into a new SecureString, so int 42 becomes the characters '4' and '2'. The culture
            // argument is not used.
            if (value.GetType().IsValueType || value is string)
            {
                global::System.Security.SecureString ss = new global::System.Security.SecureString();
                foreach (char c in value.ToString())
                {
                    ss.AppendChar(c);
                }

                // The returned SensitiveData owns the new SecureString, and its Dispose releases
                // it.
                return new SensitiveData()
                {
                    Data = ss,
                };
            }

            // Any other source type goes to the base TypeConverter, which throws
            // NotSupportedException for it.
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>
    /// Used in the "old" plugin system to designate what assembly should be injected into the host. Depreciated.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Assembly)]
    public class ServiceAssemblyAttribute : global::System.Attribute
    {
        /// <summary>
        /// Used in the "old" plugin system to designate what assembly should be injected into the host. Depreciated.
        /// </summary>
        public ServiceAssemblyAttribute()
        {
        }
    }

    /// <summary>
    /// Provides the actual service that services the class which it's placed on -- including whether the
    /// service is a singleton and what containers the service supports
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceAttribute : global::System.Attribute
    {
        /// <summary>
        /// Identifies the interface type supported by that class
        /// </summary>
        public global::System.Type InterfaceType { get; }

        /// <summary>
        /// Whether the service is a singleton
        /// </summary>
        public ServiceType ServiceType { get; set; }

        /// <summary>
        /// What sorts of containers the service supports
        /// </summary>
        public SupportedContainers SupportedContainers { get; set; }

        /// <summary>
        /// Whether the service is a singleton (the name some services set it by)
        /// </summary>
        public ServiceType Type { get => this.ServiceType; set => this.ServiceType = value; }

        /// <summary>
        /// What sorts of containers the service supports (the names some services set it by)
        /// </summary>
        public SupportedContainers Containers { get => this.SupportedContainers; set => this.SupportedContainers = value; }

        /// <summary>
        /// ContainerFilter and ExecuteFor, like Containers, read and write the single
        /// SupportedContainers value, so any of these names can be used as a named argument.
        /// Setting more than one in a usage only overwrites that same value.
        /// </summary>
        public SupportedContainers ContainerFilter { get => this.SupportedContainers; set => this.SupportedContainers = value; }

        public SupportedContainers ExecuteFor { get => this.SupportedContainers; set => this.SupportedContainers = value; }

        /// <summary>
        /// Whether or not the service allows promotions to be enabled on a global basis or on a per-project/
        /// solution basis for all projects
        /// </summary>
        public ServicePromotionMode PromotionMode { get; set; }  // can't be readonly

        /// <summary>
        /// Provides the actual service that services the class which it's placed on -- including whether the
        /// service is a singleton and what containers the service supports
        /// </summary>
        /// <param name="interfaceType">The interface type which this service will service</param>
        /// <param name="serviceType">Whether the service is a singleton</param>
        /// <param name="supportedContainers">Which containers that this service will support</param>
        /// <param name="interfaceType">The interface type which this service will service; a singleton in all containers</param>
        public ServiceAttribute(global::System.Type interfaceType)
            : this(interfaceType, ServiceType.Singleton, SupportedContainers.All)
        {
        }

        /// <param name="interfaceType">The interface type which this service will service, in all containers</param>
        /// <param name="serviceType">Whether the service is a singleton</param>
        public ServiceAttribute(global::System.Type interfaceType, ServiceType serviceType)
            : this(interfaceType, serviceType, SupportedContainers.All)
        {
        }

        /// <summary>
        /// The shorter overloads chain here, filling in ServiceType.Singleton and
        /// SupportedContainers.All for any argument they omit. AllowMultiple = true lets one class
        /// carry several ServiceAttribute instances.
        /// </summary>
        public ServiceAttribute(global::System.Type interfaceType, ServiceType serviceType, SupportedContainers supportedContainers)
        {
            // A null interface type is rejected with a throw expression before any other property
            // is set.
            this.InterfaceType = interfaceType ?? throw new global::System.ArgumentNullException("interfaceType");
            this.ServiceType = serviceType;
            this.SupportedContainers = supportedContainers;
        }

        /// <summary>
        /// Provides the actual service that services the class which it's placed on -- including whether the
        /// service is a singleton and what containers the service supports
        /// </summary>
        /// <param name="interfaceType">The interface type which this service will service</param>
        /// <param name="serviceType">Whether the service is a singleton</param>
        /// <param name="supportedContainers">Which containers that this service will support</param>
        /// <param name="promotionMode">Whether or not the service allows promotions to be enabled on a global basis
        /// or on a per-project/solution basis for all projects</param>
        public ServiceAttribute(global::System.Type interfaceType, ServiceType serviceType, SupportedContainers supportedContainers, ServicePromotionMode promotionMode)
            : this(interfaceType, serviceType, supportedContainers)
        {
            // Only this overload sets PromotionMode from a constructor argument. The others leave
            // it at its enum's default (zero) value unless a named argument sets it.
            this.PromotionMode = promotionMode;
        }
    }

    /// <summary>
    /// ToolboxCategoryAttribute is used ,e.g in TorrovioAutomation ow x64,8.3 and above to decide tabs for Toolbox i.e. toolbox categories:
    /// General and x64. It is obligation of custom components provided by customers to decide whether components should be added to General
    /// or x64. Some of custom components, e.g. BarcodeScanner contains int such as 32 or 64 and, tool decided wrongly under which Tag name to add them.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class ToolboxCategoryAttribute : global::System.Attribute
    {
        /// <summary>
        /// Constructor
        /// ToolboxCategoryAttribute.cs
        /// </summary>
        public ToolboxCategoryAttribute(ToolboxCategoryFilter filter)
        {
            // The filter is stored unchanged and cannot be changed after construction.
            this.Filter = filter;
        }

        /// <summary>
        /// Filter that can be set either for General or x64 tabs in Toolbox
        /// </summary>
        public ToolboxCategoryFilter Filter { get; }
    }

    /// <summary>
    /// Used to specify if a property should be show/hidden
    /// from the Tooltip configuration form in the IDE
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Property, AllowMultiple = false)]
    public class TooltipAttribute : global::System.Attribute
    {
        /// <summary>
        /// Whether or not to show the property in the tooltip config form
        /// </summary>
        public bool Show { get; }

        /// <summary>
        /// Constructor
        /// TooltipAttribute.cs
        /// </summary>
        public TooltipAttribute(bool show = true)
        {
            // show defaults to true, so a bare [Tooltip] keeps the property in the tooltip
            // configuration form.
            this.Show = show;
        }
    }

    /// <summary>
    /// Provides the 'variable' transfer mechanism as supported by TreeRunner when transferring to a new tree.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false)]
    public class VariableAttribute : global::System.Attribute
    {
        /// <summary>
        /// Constructor
        /// VariableAttribute.cs
        /// </summary>
        public VariableAttribute()
        {
        }
    }
}
