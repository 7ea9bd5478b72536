/*
 * Rewrites design-component project files so that legacy System.Data.OracleClient query parameters
 * become Oracle.ManagedDataAccess parameters. Run picks files by extension, then loads and parses
 * each one. In each file it finds the legacy query elements and their parameter elements. For each
 * parameter it reads the serialized constructor descriptor to learn which legacy constructor
 * produced the positional Argument elements. ConvertToPropertiesElement turns those arguments into
 * named property elements; the parameter element is then renamed and its descriptor pointed at the
 * managed default constructor, which is checked against the loaded OracleParameter type before the
 * first conversion. A failure in one file is logged, marks the step failed and does not stop the
 * remaining files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Oracle.ManagedDataAccess.Client;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Registered as transient, so each resolution of the step interface yields a new instance with
    /// its own injected helpers.
    /// </summary>
    [Service(typeof(IUpdateOracleClientStep), ServiceType.Transient)]
    public class UpdateOracleClientStep : BaseStep, IUpdateOracleClientStep
    {
        /// <summary>
        /// Supplies the candidate project file paths that Run filters by extension.
        /// </summary>
        private readonly IProjectHelper mProjectHelper;
        /// <summary>
        /// Loads and saves the raw project text; Save is reached only after a whole file has been
        /// converted without an exception.
        /// </summary>
        private readonly IPersistenceService mPersistenceService;

        /// <summary>
        /// Element local names in the project XML are full type names; this one marks a legacy
        /// query whose descendants hold the parameters to convert.
        /// </summary>
        private const string LEGACY_ORACLE_QUERY = "RaltaRix.Controls.Data.OracleQuery";
        private const string LEGACY_ORACLE_QUERY_PARAMETER = "System.Data.OracleClient.OracleParameter";
        private const string ORACLE_QUERY_PARAMETER = "Oracle.ManagedDataAccess.Client.OracleParameter";
        private const string INSTANCE_DESCRIPTOR_COMPONENT = "InstanceDescriptor";
        private const string ARGUMENTS_COMPONENT = "Arguments";
        private const string COMPLETE_ATTRIBUTE = "Complete";
        private const string ARGUMENT_ELEMENT = "Argument";
        private const string PROPERTIES_COMPONENT = "Properties";
        private const string OBJECT_DB_TYPE_VALUE = "Object";
        /// <summary>
        /// Fallback element written instead of OracleDbType when a legacy type value has no entry
        /// in mDbTypes.
        /// </summary>
        private const string DB_TYPE_ATTRIBUTE = "DbType";
        private const string ORACLE_DB_TYPE_ATTRIBUTE = "OracleDbType";
        private const string DESCRIPTION = "Update Oracle client components and its parameters";
        private const string UPDATE_ORACLE_CLIENT = "UpdateOracleClient";
        private const string MEMBER_INFO_ATTRIBUTE = "MemberInfo";
        /// <summary>
        /// Base64 serialized descriptor written into the MemberInfo attribute of every converted
        /// parameter. ValidateOracleParameterDefaultCtorDescriptor decodes it and requires it to
        /// name the loaded OracleParameter assembly and type and a parameterless constructor. A
        /// mismatch stops conversion instead of writing a descriptor that does not fit the
        /// installed client.
        /// </summary>
        private const string ORACLE_PARAMETER_DEFAULT_CTOR_MEMBER_INFO =
            "" +
            "AAEAAAD/////AQAAAAAAAAAMAgAAAFlTeXN0ZW0uUmVmbGVjdGlvbi5NZW1iZXJJbmZvU2VyaWFs" +
            "aXphdGlvbkhvbGRlciwgU3lzdGVtLlJ1bnRpbWUuU2VyaWFsaXphdGlvbiwgVmVyc2lvbj00LjAu" +
            "MC4wLCBDdWx0dXJlPW5ldXRyYWwsIFB1YmxpY0tleVRva2VuPWI3N2E1YzU2MTkzNGUwODkFAQAA" +
            "AEpTeXN0ZW0uUmVmbGVjdGlvbi5NZW1iZXJJbmZvU2VyaWFsaXphdGlvbkhvbGRlcitNZW1iZXJJ" +
            "bmZvU2VyaWFsaXphdGlvbkhvbGRlcgMAAABETWVtYmVyVHlwZQhGaWVsZEluZm8JTWVtYmVyVHlw" +
            "ZQpBc3NlbWJseU5hbWULTmFtZQpDbGFzc05hbWUJU2lnbmF0dXJlClNpZ25hdHVyZTICOVN5c3Rl" +
            "bS5SdW50aW1lLlNlcmlhbGl6YXRpb24uTWVtYmVySW5mb1NlcmlhbGl6YXRpb25Ib2xkZXIrTWVt" +
            "YmVyVHlwZQIAAAAPDwwbAAAAHE9yYWNsZS5NYW5hZ2VkRGF0YUFjY2Vzcy4gADAAAAAuME9yYWNs" +
            "ZS5NYW5hZ2VkRGF0YUFjY2Vzcy5DbGllbnQsIFZlcnNpb249OS4yMS4xMjAuMTg2LCBDdWx0dXJl" +
            "PW5ldXRyYWwsIFB1YmxpY0tleVRva2VuPTg5YjQ4M2Y0MjkyYzU2NGUGBwAAAA5wYXJhbUNvdW50" +
            "UGFyYW1zU2lnAAQAAAMECR4AAAAJHwAAAAkgAAAACSEAAAAJIgAAAAkjAAAACSQAAAAJJQAAAAkm" +
            "AAAACScAAAAJKAAAAAkpAAAACSoAAAAJKwAAAAksAAAACS0AAAAJLgAAAAkvAAAACTAAAAAJMQAA" +
            "AAkyAAAACTMAAAAJNAAAAAk1AAAACTYAAAAJNwAAAAk4AAAAoAAAAIEo823zoRDSEYEuAEDAz8Tj" +
            "BwMAAAIAAAAGOgAAAAQoVm9pZCAuY3RvcigpCDoAAAAKAAAACTwAAAAJPQAAAAk+AAAACT8AAAAJ" +
            "QAAAAAlBAAAACUIAAAAJQwAAAAlEAAAACUUAAAAJRgAAAAlHAAAACUgAAAAJSQAAAAlKAAAACUsA" +
            "AAAJTAAAAAlNAAAACU4AAAAJTwAAAAlQAAAACVEAAAAJUgAAAAlTAAAACVQAAAAJVQAAAAlWAAAA" +
            "CVcAAAAJWAAAAAlZAAAACVoAAAAJWwAAAAlcAAAACV0AAAAJXgAAAAlfAAAACWAAAAAJYQAAAAli" +
            "AAAACWMAAAAJZAAAAAllAAAACWYAAAAJZwAAAAloAAAACWkAAAAJagAAAAlrAAAACWwAAAAJbQAA" +
            "AAAAAAAAAgQEAAAACm5hbWUJRGJUeXBlSW5mbypTeXN0ZW0uRGF0YS5PcmFjbGVDbGllbnQuT3Jh" +
            "Y2xlUGFyYW1ldGVyLCBTeXN0ZW0uRGF0YS5PcmFjbGVDbGllbnQsIFZlcnNpb249NC4wLjAuMCwg" +
            "Q3VsdHVyZT1uZXV0cmFsLCBQdWJsaWNLZXlUb2tlbj1iMDNmNWY3ZjExZDUwYTNhDG9yYWNsZVR5" +
            "cGUOc3JjQ29sdW1uQ291bnQNYXR0cmlidXRlQ291bnQHdmFsdWVzQ29kZQRQYXJhbQ1wYXJhbWV0" +
            "ZXJDb3VudI0qU3lzdGVtLkNvbXBvbmVudE1vZGVsLkFycmF5Q29udmVydGVyDkJhc2VOdW1iZXJD" +
            "b2RlUmVsYXRpdmVOdW1iZXIIZGVmYXVsdER0CkRlZmF1bHREc1QKZGVmYXVsdFRtcApkZWZhdWx0" +
            "VHN0CmRlZmF1bHRUc2ULZGVmYXVsdFRzdHoJZm9ybWF0Q29kZQhJc0ZpeGVkS0lzQXJyYXlTaXpl" +
            "WAhJc0xvY2tlZAhJc051bGxhYmxlCUlzTnVtZXJpY5UwU3lzdGVtLkNvbXBvbmVudE1vZGVsLk13" +
            "Y1N0cmluZ1R5cGVDb252ZXJ0ZXIZTURhdGFBY2Nlc3MuUGFyYW1ldGVyTmFtZRZPcmFjbGVEYlR5" +
            "cGUuTWFuYWdlZByf8Vo5+1kBAQABCQgDExU9U3lzdGVtLkdsb2JhbGl6YXRpb24uVGV4dEluZm8s" +
            "IG1zY29ybGliLCBWZXJzaW9uPTIuMC4wLjAsIEN1bHR1cmU9bmV1dHJhbCwgUHVibGljS2V5VG9r" +
            "ZW49Yjc3YTVjNTYxOTM0ZTA4OS5EYXRhLkJpbmRhYmxlPSYwU3lzdGVtLkNvbXBvbmVudE1vZGVs" +
            "LldjVW5pY29kZVN0cmluZ1R5cGVDb252ZXJ0ZXKAr9H6SistCAgHFAgICAcIFAgICAcIFAgIBCFQ" +
            "U3lzdGVtLkNvbXBvbmVudE1vZGVsLk1lbWJlckJpbmRpbmdDb252ZXJ0ZXKAr83oX3oQxU0CAAAA" +
            "AgAAAAwSDQgIAQEUFBMIwK+g8Ep7ELdNAgAAAAISDggIAQEUFBQPwKCZ73plELdNAgAAAAISDwgI" +
            "ARQUFA7AoLem0WUQt00CAAAAAgAAAAESDyYPDw8PDw8UCAQBAQwMAQESEAgICAUBAQgBCAgICAwC" +
            "AQEWAAEYBQAAwCwFAADAWQAAwJ8CAMDSAQDAsQEAwBgBAMB7AwADA8CcAgADA8AhAgADBQAAwBMC" +
            "AMDAAQDACwEAwC0CAAMFABIE/////6IB8AKkASV8TWFuYWdlZFBlcnNpc3RlbmNlIHtcIjExYjFk" +
            "Y2VjOWVjYWFlZjE1M2UxMWY1MjcyMmI1ZjMzMFwiOntcXFwicGVyc2lzdERhdGFTb3VyY2VcXFwi" +
            "OntcXFxpbmNsdWRlZEF0dHJpYnV0ZXNcXFwiOltcr0lzTnVsbGFibGVcIixcXFwiQ29uZmlndXJh" +
            "dGlvblByb3ZpZGVyR2VuZXJhdGVzUmlnaHRTaXplQXNEZWZhdWx0XFwiLFxcXCJEZWZhdWx0Vmls" +
            "dFxc68hU3JjVmVyc2lvblxc68pSYXdWYWx1ZVxcvhJjb25uZWN0aW9uU3RyaW5nXCJdfX19fSWi" +
            "An3uXCJnbG9iYWwuY2EuQXR0cmlidXRlTWV0YWRhdGFcewcaR3VhcmFudGVlZEF0dHJpYnV0ZXNc" +
            "X4ICbUtHYXRlXFyEiWZhbHNlXFxcIixcXFwiQXBwbHlWYWx1ZVRvQ29sbGVjdGlvblxcgoVNZXRo" +
            "b2RcXn6DPQLGQVBpU2VydmVyay5NY1wXXDuCkUNvbnN0cmFpbnRUeXBlXFy9U3BhY2UgYmxvY2su" +
            "XFx+gj2AKF5kXFxcIixcXFwiRXZhbHVhdGVTeW50YXhcXsdGbHNcdcKFTkFFXFxcIixcXFwiQ2Fu" +
            "Rm9sZCkZ4IHAXFxAXCI9+X1lfQLTQWx3YXlzS1wRvQI1QXdhaXRhYmxlXFx9gn6DOUFGdW5jXFyE" +
            "XFw+XFxcIixcXFwiQ2hhbmdlXFthSWZFbXB0eX6DWFhPX35+hkQge/dBUEZpbGxWYWxleF9+Zq/I" +
            "o1Z565KAXH2BIH36RU5vbl9tCYB8XH1+gn6DRTKkgwIwoH1+ggORg4Mjon6BgYG7PYAkXDxcIix8" +
            "3aNcIicwMJGDwEQqXFtpXF0pJF9+Yg2qgX2g0IJ+g23yJ309xEV4aXN/txmtfaB7faAgX8lCYXNl" +
            "W4Jfd9iErXLHYbxhX35/UUhWaXNDXygBMSMxQKMxXH2DA/1+VVxcXCJ9Xn5CXCJ+Xzl9Wli5U0VU" +
            "XCJ+LH5jNn5dVXBkYXRlXFx+fX1+XHUTdFJwcmV2X1RleHR+Yl9+aXB0aW9Oign5Zwd8gIMFhSv/" +
            "Cxn2XX0zXCLcLH1+hKo5IHwp~e6BBXihKBtcdfZEaXJlY3RpolwiOlwiSW6DKWAnRry+ACKDWX36" +
            "Z35wdXShWH0dCg=="+
            "=";
        /// <summary>
        /// Maps legacy OracleType value text found in the arguments to managed OracleDbType names.
        /// Several legacy names share one target, e.g. LongVarChar and VarChar both become
        /// Varchar2, and unsigned types widen, e.g. UInt16 to Int32. A name absent here makes
        /// ConvertToPropertiesElement write DbType Object instead.
        /// </summary>
        private readonly Dictionary<string, string> mDbTypes = new()
        {
            { "Cursor", "RefCursor" },
            { "DateTime", "Date" },
            { "IntervalDayToSecond", "IntervalDS" },
            { "IntervalYearToMonth", "IntervalYM" },
            { "LongVarChar", "Varchar2" },
            { "Number", "Decimal" },
            { "NVarChar", "NVarchar2" },
            { "RowId", "Rowid" },
            { "TimestampLocal", "TimeStampLTZ" },
            { "TimestampWithTZ", "TimeStampTZ" },
            { "VarChar", "Varchar2" },
            { "UInt16", "Int32" },
            { "UInt32", "Int64" },
            { "SByte", "Byte" },
            { "Float", "Single" },
            { "BFile", "BFile" },
            { "Blob", "Blob" },
            { "Byte", "Byte" },
            { "Char", "Char" },
            { "Clob", "Clob" },
            { "LongRaw", "LongRaw" },
            { "NChar", "NChar" },
            { "NClob", "NClob" },
            { "Raw", "Raw" },
            { "TimeStamp", "TimeStamp" },
            { "Int16", "Int16" },
            { "Int32", "Int32" },
            { "Double", "Double" }
        };

        /// <summary>
        /// Maps legacy constructor parameter names to managed property names. A name not listed,
        /// such as size or direction, is looked up directly as a property name, ignoring case.
        /// </summary>
        private readonly Dictionary<string, string> mLegacyProperties = new()
        {
            { "oracleType", "OracleDbType" },
            { "name", "ParameterName" },
            { "srcColumn", "SourceColumn" },
            { "srcVersion", "SourceVersion" },
            { "srcColumnNullMapping", "SourceColumnNullMapping" },
            { "obj", "Value" },
            { "type", "DbType" }
        };

        /// <summary>
        /// Each key is constructor signature text searched for in the decoded MemberInfo; the value
        /// lists the argument names in the same order as the Argument elements. The closing
        /// parenthesis keeps a shorter key from occurring inside a longer signature. For example,
        /// the (String, OracleType) key ends in ")" but the three-argument signature continues with
        /// ", System.Int32", so a well-formed descriptor matches one entry.
        /// </summary>
        private static readonly IReadOnlyList<KeyValuePair<string, string[]>> sLegacyConstructorParameters = new[]
        {
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Data.OracleClient.OracleType, System.Int32, System.Data.ParameterDirection, System.Boolean, System.Byte, System.Byte, System.String, System.Data.DataRowVersion, System.Object)",
                new[] { "name", "oracleType", "size", "direction", "isNullable", "precision", "scale", "srcColumn", "srcVersion", "value" }),
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Data.OracleClient.OracleType, System.Int32, System.Data.ParameterDirection, System.String, System.Data.DataRowVersion, System.Boolean, System.Object)",
                new[] { "name", "oracleType", "size", "direction", "sourceColumn", "sourceVersion", "sourceColumnNullMapping", "value" }),
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Data.OracleClient.OracleType, System.Int32, System.String)",
                new[] { "name", "oracleType", "size", "srcColumn" }),
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Data.OracleClient.OracleType, System.Int32)",
                new[] { "name", "oracleType", "size" }),
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Data.OracleClient.OracleType)",
                new[] { "name", "oracleType" }),
            new KeyValuePair<string, string[]>(
                ".ctor(System.String, System.Object)",
                new[] { "name", "value" }),
            new KeyValuePair<string, string[]>(
                ".ctor()",
                Array.Empty<string>())
        };

        /// <summary>
        /// The logger is passed to BaseStep, which backs LogInformation and LogError.
        /// </summary>
        public UpdateOracleClientStep(IProjectHelper projectHelper, IPersistenceService persistenceService, IConsoleLogger logger) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
        }

        /// <summary>
        /// Name and OptionsFlag return the same string, so the step is listed and selected under
        /// one identifier.
        /// </summary>
        public override string Name => UPDATE_ORACLE_CLIENT;

        public override string RunDescription => DESCRIPTION;

        public override string OptionsFlag => UPDATE_ORACLE_CLIENT;

        public override StepResult Run()
        {
            bool success = true;
            // Lets validation run lazily, only once a legacy parameter is actually found. The flag
            // is set after a successful check, so a failed check is retried by the next file that
            // has parameters.
            bool mMemberInfoValidated = false;
            // Only automation and globals project files can contain the query components handled
            // here.
            IEnumerable<string> projs = mProjectHelper.GetDesignComponentProjectFiles().Where(f => f.EndsWith(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION) || f.EndsWith(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION));

            foreach (string projectPath in projs)
            {
                try
                {
                    string projectContent = mPersistenceService.Load(projectPath);
                    XDocument doc = new XDocument().Parse(projectContent, false);
                    XElement rootNode = doc.Root!;
                    IEnumerable<XElement> oracleClients = rootNode.Descendants().Where(n => n.Name.LocalName == LEGACY_ORACLE_QUERY);
                    // Files without a legacy query are skipped and not rewritten.
                    if (!oracleClients.Any()) continue;

                    foreach (XElement oracleClient in oracleClients)
                    {
                        IEnumerable<XElement> oracleParams = oracleClient.Descendants().Where(n => n.Name.LocalName == LEGACY_ORACLE_QUERY_PARAMETER);
                        // A query with no parameters changes nothing, but its file still reaches
                        // the serialize-and-save step below.
                        if (oracleParams.Any())
                        {
                            if (!mMemberInfoValidated)
                            {
                                // A failing check throws into this file's catch block, so the file
                                // is left unsaved and counted as failed.
                                ValidateOracleParameterDefaultCtorDescriptor();
                                mMemberInfoValidated = true;
                            }

                            foreach (XElement oracleParam in oracleParams)
                            {
                                // Both the descriptor and its Arguments are required; a missing
                                // one throws and fails the entire file, not only this parameter.
                                XElement? instanceDescriptor = oracleParam.Descendants().FirstOrDefault(n => n.Name.LocalName == INSTANCE_DESCRIPTOR_COMPONENT);
                                if (instanceDescriptor == null)
                                {
                                    throw new InvalidOperationException("Oracle parameter InstanceDescriptor element is missing.");
                                }

                                XElement? argumentsXml = oracleParam.Descendants().FirstOrDefault(n => n.Name.LocalName == ARGUMENTS_COMPONENT);
                                if (argumentsXml == null)
                                {
                                    throw new InvalidOperationException("Oracle parameter Arguments element is missing.");
                                }

                                XAttribute? memberInfo = instanceDescriptor.Attribute(MEMBER_INFO_ATTRIBUTE);
                                // Throws unless the descriptor decodes to exactly one known legacy
                                // constructor, which gives the meaning of each positional
                                // argument.
                                string[] legacyParams = GetLegacyConstructorParameterNames(memberInfo);

                                // The arguments must be converted before the element is renamed
                                // and the descriptor replaced, because conversion depends on the
                                // legacy constructor read from the old MemberInfo.
                                XElement newPropertiesXml = ConvertToPropertiesElement(legacyParams, argumentsXml);
                                // The new Properties element takes the Arguments element's place,
                                // so the constructor no longer receives positional values.
                                argumentsXml.ReplaceWith(newPropertiesXml);
                                oracleParam.Name = ORACLE_QUERY_PARAMETER;
                                // An incomplete instance descriptor tells the deserializer that
                                // the constructor alone does not rebuild the object, so the
                                // property values must be applied after construction.
                                instanceDescriptor.SetAttributeValue(COMPLETE_ATTRIBUTE, false.ToString());
                                // memberInfo cannot be null here, because
                                // GetLegacyConstructorParameterNames throws on null. The new
                                // descriptor names the parameterless constructor, which matches
                                // the removal of Arguments.
                                memberInfo!.Value = ORACLE_PARAMETER_DEFAULT_CTOR_MEMBER_INFO;
                            }
                        }
                    }
                    // Reached only when every parameter in the file converted, so a failure
                    // part-way leaves the file on disk unchanged.
                    string updatedProjectContent = doc.Serialize();
                    mPersistenceService.Save(projectPath, updatedProjectContent);
                    this.LogInformation($"Updated oracle client components for '{projectPath}'");
                }
                catch (Exception)
                {
                    // Only the path is logged; the exception itself is discarded, and processing
                    // continues with the next file.
                    success = false;
                    this.LogError($"Error while updating oracle client components in '{projectPath}'.");
                }
            }
            // One failed file makes the whole step report Error, even if other files were saved.
            if (!success)
            {
                return StepResult.Error;
            }
            return StepResult.Success;
        }

        /// <summary>
        /// Decodes the MemberInfo attribute and returns the ordered legacy argument names for its
        /// constructor. It throws InvalidOperationException when the attribute is missing or blank,
        /// is not base64, does not describe a legacy OracleParameter member, or matches zero or
        /// several known signatures.
        /// </summary>
        private string[] GetLegacyConstructorParameterNames(XAttribute? memberInfoAttribute)
        {
            if (memberInfoAttribute == null || string.IsNullOrWhiteSpace(memberInfoAttribute.Value))
            {
                throw new InvalidOperationException("Oracle parameter MemberInfo is missing.");
            }

            string memberInfo;
            try
            {
                // Decoding as UTF-8 makes the type and signature names stored as text inside the
                // serialized data searchable with Contains; non-text bytes only add characters
                // that the searches ignore.
                memberInfo = Encoding.UTF8.GetString(Convert.FromBase64String(memberInfoAttribute.Value));
            }
            catch (FormatException exception)
            {
                throw new InvalidOperationException("Oracle parameter MemberInfo is not valid base64.", exception);
            }

            // Rejects descriptors that are not serialized member holders or that belong to a type
            // other than the legacy parameter, before any signature matching.
            if (!memberInfo.Contains("System.Reflection.MemberInfoSerializationHolder") || !memberInfo.Contains(LEGACY_ORACLE_QUERY_PARAMETER))
            {
                throw new InvalidOperationException("Oracle parameter MemberInfo does not describe a legacy OracleParameter constructor.");
            }

            KeyValuePair<string, string[]>[] matches = sLegacyConstructorParameters
                .Where(candidate => memberInfo.Contains(candidate.Key))
                .ToArray();

            // Zero matches means an unknown signature and more than one means an ambiguous one; in
            // either case the argument positions cannot be interpreted.
            if (matches.Length != 1)
            {
                throw new InvalidOperationException("Oracle parameter MemberInfo uses a malformed or unsupported constructor signature.");
            }

            return matches[0].Value;
        }

        /// <summary>
        /// Ensures that the embedded replacement descriptor fits the OracleParameter type actually
        /// loaded, before any parameter is rewritten to use it.
        /// </summary>
        private void ValidateOracleParameterDefaultCtorDescriptor()
        {
            Type oracleParameterType = typeof(OracleParameter);

            // Converted parameters are rebuilt through a parameterless constructor, so its absence
            // would make every rewritten descriptor unusable.
            if (oracleParameterType.GetConstructor(Type.EmptyTypes) == null)
            {
                throw new InvalidOperationException(
                    oracleParameterType.FullName + " does not provide a public default constructor.");
            }

            // An invalid constant would throw FormatException here; it is not caught locally and
            // reaches Run's per-file catch.
            string descriptor = Encoding.UTF8.GetString(
                Convert.FromBase64String(ORACLE_PARAMETER_DEFAULT_CTOR_MEMBER_INFO));

            // The assembly FullName includes version and public key token, so a different
            // installed client version fails the check even when the type name matches.
            string[] expectedTokens = new[]
            {
                "System.Reflection.MemberInfoSerializationHolder",
                oracleParameterType.Assembly.FullName!,
                oracleParameterType.FullName!,
                "Void .ctor()"
            };

            if (expectedTokens.Any(value => !descriptor.Contains(value)))
            {
                throw new InvalidOperationException(
                    "Oracle parameter default constructor descriptor does not match the installed " +
                    oracleParameterType.Assembly.FullName + " assembly.");
            }
        }

        /// <summary>
        /// Pairs each legacy argument name with the Argument element at the same index and emits
        /// one property element per usable pair. Names with no matching property, missing Argument
        /// elements and arguments without a value attribute are skipped, so the result can have
        /// fewer children than legacyParams, or none.
        /// </summary>
        private XElement ConvertToPropertiesElement(string[] legacyParams, XElement argumentsXml)
        {
            XElement propertiesXml = new XElement(PROPERTIES_COMPONENT);

            // Non-public and static properties are included, so a legacy name can match any
            // property OracleParameter declares.
            PropertyInfo[] newProperties = typeof(OracleParameter).GetProperties(
                        BindingFlags.Instance |
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic);

            for (int i = 0; i < legacyParams.Length; i++)
            {
                string legacyParam = legacyParams[i];
                // Example: "name" is in mLegacyProperties and resolves to ParameterName; "size" is
                // not, so it matches the property Size directly, ignoring case.
                PropertyInfo? newProperty = mLegacyProperties.TryGetValue(legacyParam, out string? propName)
                    ? newProperties.FirstOrDefault(p => p.Name.Equals(propName, StringComparison.OrdinalIgnoreCase))
                    : newProperties.FirstOrDefault(p => p.Name.Equals(legacyParam, StringComparison.OrdinalIgnoreCase));

                // Arguments are matched by position; ElementAtOrDefault gives null when the XML
                // has fewer Argument elements than the signature has parameters.
                XElement? argumentXml = argumentsXml.Elements(ARGUMENT_ELEMENT).ElementAtOrDefault(i);

                if (newProperty != null && argumentXml != null)
                {
                    string? argValue = argumentXml.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    if (argValue != null)
                    {
                        XElement argXml;
                        // An exact, case-sensitive comparison with the resolved property name;
                        // only the type argument goes through the mDbTypes translation.
                        if (newProperty.Name.Equals(ORACLE_DB_TYPE_ATTRIBUTE))
                        {
                            // Example: value "VarChar" yields an OracleDbType element with value
                            // Varchar2, while a value missing from mDbTypes yields a DbType
                            // element with value Object.
                            argXml = mDbTypes.TryGetValue(argValue, out string? strDbType)
                                ? new XElement(ORACLE_DB_TYPE_ATTRIBUTE, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, strDbType))
                                : new XElement(DB_TYPE_ATTRIBUTE, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, OBJECT_DB_TYPE_VALUE));
                        }
                        else
                        {
                            // Every other argument keeps its value text unchanged, under the
                            // managed property's exact name.
                            argXml = new XElement(newProperty.Name, new XAttribute(DesignCompXmlConsts.VALUE_ATTRIBUTE, argValue));
                        }
                        propertiesXml.Add(argXml);
                    }
                }
            }

            return propertiesXml;
        }
    }
}
