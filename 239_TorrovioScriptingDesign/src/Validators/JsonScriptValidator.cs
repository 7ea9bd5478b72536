/*
 * Checks JSON schemas and sample JSON for the scripting designer and reshapes them for display.
 * IsSchemaValid gates the other checks. It parses the schema, rejects empty schemas, root arrays
 * and unknown top-level keywords, then requires the injected code generator to produce source from
 * it. IsJsonValid and ConvertNullablesInSchema both run that check first. IsJsonValid then
 * evaluates the sample with the Json.Schema library and flattens the nested results through
 * GetAllDetails. ConvertNullablesInSchema walks the schema tree and adds "null" to selected type
 * entries. Problems come back as lists of JsonScriptValidationError messages.
 */
using Json.Pointer;
using Json.Schema;
using NJsonSchema.CodeGeneration.CSharp;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.CodeGenerators;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using System.Text.RegularExpressions;

namespace Torrovio.Scripting.Design.Validators
{
    /// <summary>
    /// Error record, read-only from outside. The one-argument form leaves LineNumber and Path unset
    /// and carries document-wide messages such as syntax or exception notices. Schema evaluation
    /// errors use the three-argument form, with a null line and the instance location as Path.
    /// </summary>
    public class JsonScriptValidationError
    {
        public JsonScriptValidationError(string message)
        {
            Message = message;
        }

        public JsonScriptValidationError(string message, long? lineNumber, string path) : this(message)
        {
            LineNumber = lineNumber;
            Path = path;
        }

        public string Message { get; private set; }

        public long? LineNumber { get; private set; }

        /// <summary>
        /// Null for errors created through the message-only constructor.
        /// </summary>
        public string Path { get; private set; }
    }

    [Service(typeof(IJsonScriptValidator), Torrovio.RaltaRix.ServiceType.LocalService, Torrovio.RaltaRix.SupportedContainers.STANDARD)]
    public class JsonScriptValidator : IJsonScriptValidator
    {
        /// <summary>
        /// Schema keyword name and the JSON Schema primitive type names. Type names are compared
        /// case-insensitively wherever they are matched below.
        /// </summary>
        private const string TYPE_FIELD = "type";
        private const string NULL_TYPE = "null";
        private const string STRING_TYPE = "string";
        private const string BOOLEAN_TYPE = "boolean";
        private const string NUMBER_TYPE = "number";
        private const string INTEGER_TYPE = "integer";
        private const string OBJECT_TYPE = "object";
        private const string ARRAY_TYPE = "array";

        private readonly IJsonCodeGenerator mJsonCodeGenerator;
        private readonly ILogger mLogger;

        /// <summary>
        /// The seven primitive schema types, returned unchanged by ValidTypes. The list is static,
        /// so every instance hands out the same object.
        /// </summary>
        private static readonly IEnumerable<SchemaValueType> mSchemaValueTypes = new List<SchemaValueType>()
        {
            SchemaValueType.Array, SchemaValueType.Boolean, SchemaValueType.Integer, SchemaValueType.Null,
            SchemaValueType.Number, SchemaValueType.Object, SchemaValueType.String
        };

        public IEnumerable<SchemaValueType> ValidTypes
        {
            get
            {
                return mSchemaValueTypes;
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive set of names allowed as top-level properties of a schema.
        /// IsSchemaValid rejects any other root name, so "Type" or "propertes" fails. Only the root
        /// object's own property names are checked; nested schemas are not compared against this
        /// set.
        /// </summary>
        private readonly HashSet<string> mKnownKeywords = new(StringComparer.Ordinal)
        {
            // Core / identification
            "$id", "$schema", "$ref", "$defs", "$anchor", "$dynamicRef", "$dynamicAnchor",
            "$comment", "$vocabulary", "$recursiveRef", "$recursiveAnchor",
            "definitions", // Legacy (draft-07) alias for $defs

            // Schema composition
            "type", "properties", "items", "prefixItems", "additionalProperties",
            "required", "enum", "const", "allOf", "anyOf", "oneOf", "not",
            "if", "then", "else",

            // Metadata / informational
            "title", "description", "default", "examples", "deprecated",
            "readOnly", "writeOnly", "format",

            // Validation keywords
            "minimum", "maximum", "exclusiveMinimum", "exclusiveMaximum", "multipleOf",
            "minLength", "maxLength", "pattern",
            "minItems", "maxItems", "uniqueItems", "contains", "minContains", "maxContains",
            "minProperties", "maxProperties",
            "patternProperties", "propertyNames", "dependentSchemas", "dependentRequired",
            "unevaluatedItems", "unevaluatedProperties",

            // Content (non-validating annotations)
            "contentEncoding", "contentMediaType", "contentSchema"
        };

        /// <summary>
        /// The code generator serves only as the final step of IsSchemaValid. The logger records
        /// exceptions caught while parsing or formatting.
        /// </summary>
        public JsonScriptValidator(IJsonCodeGenerator codeGenerator, ILogger logger)
        {
            mJsonCodeGenerator = codeGenerator;
            mLogger = logger;
        }

        /// <summary>
        /// Validates the provided JSON string against a specified JSON schema and reports any validation errors.
        /// </summary>
        /// <remarks>Both the schema and the JSON string must be non-null and non-empty. If the JSON
        /// string fails schema validation or the schema itself is invalid, the method returns false and populates the
        /// errors collection with details about each issue. The errors collection is always set, even if no validation
        /// errors are found.</remarks>
        /// <param name="jsonSchemaString">A string containing the JSON schema used to validate the target JSON. Cannot be null or empty.</param>
        /// <param name="jsonString">A string representing the JSON data to be validated against the provided schema. Cannot be null or
        /// empty.</param>
        /// <param name="errors">When this method returns, contains a collection of validation errors if the JSON is not valid; otherwise, an
        /// empty collection. This parameter is passed uninitialized.</param>
        /// <returns>true if the JSON string is valid according to the specified schema; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">Thrown if either jsonSchemaString or jsonString is null or consists only of white-space characters.</exception>
        public bool IsJsonValid(string jsonSchemaString, string jsonString, out IEnumerable<JsonScriptValidationError> errors)
        {
            if (String.IsNullOrWhiteSpace(jsonSchemaString))
            {
                throw new ArgumentNullException(nameof(jsonSchemaString));
            }

            if (String.IsNullOrWhiteSpace(jsonString))
            {
                throw new ArgumentNullException(nameof(jsonString));
            }

            List<JsonScriptValidationError> finalErrors = new();

            // Validate the schema before validating the JSON against it
            bool isValid = IsSchemaValid(jsonSchemaString, out errors);
            // When the schema fails, a summary message is put ahead of the schema errors, and the
            // sample JSON is never parsed.
            if (!isValid)
            {
                finalErrors.Add(new JsonScriptValidationError("JSON schema is not valid to compare JSON against. Please fix the schema and try to validate again."));
                finalErrors.AddRange(errors);
                errors = finalErrors;
                return false;
            }

            try
            {
                // The schema is parsed again, this time into an evaluable JsonSchema. A failure
                // here, or a syntax error in the sample, lands in the catch block below.
                JsonSchema schema = JsonSchema.FromText(jsonSchemaString);
                JsonElement jsonElement = JsonSerializer.Deserialize<JsonElement>(jsonString);

                // Hierarchical output keeps the nested details so that all errors can be gathered.
                EvaluationResults evaluationResults = schema.Evaluate(jsonElement, new EvaluationOptions
                {
                    OutputFormat = OutputFormat.Hierarchical
                });
                
                isValid = evaluationResults.IsValid;

                // The result tree is walked only on failure, so a valid sample leaves finalErrors
                // empty.
                if (!isValid)
                {
                    GetAllDetails(evaluationResults, finalErrors);
                }
            }
            catch (Exception ex)
            {
                // A JsonException first adds an entry with its line and path. Every exception then
                // adds the generic message and is logged, so a syntax error yields two entries.
                if (ex is JsonException jsonException)
                {
                    finalErrors.Add(new JsonScriptValidationError($"Detected a JSON syntax error at" +
                        $" line number: {jsonException.LineNumber} path: {jsonException.Path} details: {jsonException.Message}."));
                }

                isValid = false;
                finalErrors.Add(new JsonScriptValidationError($"Error occurred while processing the sample JSON."));
                mLogger.LogError(TraceCategory.STUDIO, ex, "JsonScriptValidator.IsJsonValid - error occurred when deserializing the sample JSON.");
            }

            // Replaces the collection that IsSchemaValid assigned. On this path that collection is
            // always empty, because every error there also clears isValid.
            errors = finalErrors;

            return isValid;
        }

        /// <summary>
        /// Determines whether the specified JSON schema string is valid according to schema syntax rules.
        /// </summary>
        /// <remarks>This method checks for required schema properties and verifies that the schema can
        /// be processed by the code generator. If the schema is missing required properties or cannot be processed,
        /// validation fails and an error message is returned.</remarks>
        /// <param name="schemaString">The JSON schema to validate. Must be a non-null, non-empty string.</param>
        /// <param name="errors">When this method returns, contains a JsonScriptValidationError with details about why the schema is not
        /// valid if validation fails; otherwise, an empty collection.</param>
        /// <returns>true if the schema is valid; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">Thrown if schemaString is null or consists only of white-space characters.</exception>
        public bool IsSchemaValid(string schemaString, out IEnumerable<JsonScriptValidationError> errors)
        {
            if (String.IsNullOrWhiteSpace(schemaString))
            {
                throw new ArgumentNullException(nameof(schemaString));
            }

            bool isValid = true;
            List<JsonScriptValidationError> finalErrors = new();

            try
            {
                // We just need to ensure the JSON is valid
                JsonElement schemaJsonElement = JsonSerializer.Deserialize<JsonElement>(schemaString);

                // If the schema is empty, basically
                if (schemaJsonElement.ValueKind != JsonValueKind.Object ||
                    !schemaJsonElement.EnumerateObject().Any())
                {
                    isValid = false;
                    finalErrors.Add(new JsonScriptValidationError($"Schema is invalid. There are no keywords found."));
                }
                else
                {
                    // Check for objects that are root arrays
                    if (schemaJsonElement.TryGetProperty(TYPE_FIELD, out JsonElement typeElement) && typeElement.ValueKind == JsonValueKind.String)
                    {
                        if (typeElement.GetString()?.Equals(ARRAY_TYPE, StringComparison.OrdinalIgnoreCase) ?? false)
                        {
                            isValid = false;
                            finalErrors.Add(new JsonScriptValidationError($"Root objects that are arrays are not supported. Consider wrapping the root-level array inside an object."));
                        }
                    }

                    // Check unknown keywords in the schema and log them as invalid schema items
                    foreach (JsonProperty property in schemaJsonElement.EnumerateObject())
                    {
                        // If not a known keyword, treat as error
                        if (!mKnownKeywords.Contains(property.Name))
                        {
                            isValid = false;
                            finalErrors.Add(new JsonScriptValidationError($"The following keyword is unrecognized: {property.Name}. Remove this keyword from the schema."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // As in IsJsonValid, a syntax error produces a detailed entry followed by the
                // generic one.
                if (ex is JsonException jsonException)
                {
                    finalErrors.Add(new JsonScriptValidationError($"Detected a JSON syntax error at" +
                        $" line number: {jsonException.LineNumber} path: {jsonException.Path} details: {jsonException.Message}."));
                }

                isValid = false;
                finalErrors.Add(new JsonScriptValidationError($"Error occurred while processing JSON schema."));
                mLogger.LogError(TraceCategory.STUDIO, ex, "JsonScriptValidator.IsSchemaValid - error occurred when deserializing JSON schema.");
            }

            // Code generation runs only when every earlier check passed. A blank generated source
            // is the failure signal, and the source itself is discarded after that test.
            if(isValid)
            {
                // Try to create objects from the schema.
                // If the type generator can build objects, the schema is valid.
                string generatedSource = mJsonCodeGenerator.GenerateJsonClassesSource("test-namespace", schemaString);
                if (String.IsNullOrWhiteSpace(generatedSource))
                {
                    isValid = false;
                    finalErrors.Add(new JsonScriptValidationError($"Unable to generate objects to parse JSON into. Ensure that the schema is valid and has definitions/properties for desired object structure."));
                }
            }

            errors = finalErrors;

            return isValid;
        }

        /// <summary>
        /// Formats the specified JSON string with indentation for improved readability.
        /// </summary>
        /// <remarks>This method reformats the input JSON so that each property appears on its own line,
        /// making it easier to read and debug. The returned string preserves all original data but may increase
        /// memory usage for large documents.</remarks>
        /// <param name="jsonString">The JSON string to pretty print. Must not be null, empty, or consist only of white-space characters.</param>
        /// <param name="errors">When this method returns, contains a collection of errors that occurred during formatting if the operation
        /// fails; otherwise, an empty collection.</param>
        /// <returns>A new string containing the pretty-printed JSON if formatting succeeds; otherwise, null.</returns>
        /// <exception cref="ArgumentNullException">Thrown when jsonString is null, empty, or consists only of white-space characters.</exception>
        public string PrettyPrint(string jsonString, out IEnumerable<JsonScriptValidationError> errors)
        {
            if (String.IsNullOrWhiteSpace(jsonString))
            {
                throw new ArgumentNullException(nameof(jsonString));
            }

            List<JsonScriptValidationError> finalErrors = new();
            // Stays null when parsing or formatting fails, so callers get null together with the
            // errors.
            string jsonPretty = null;

            // Now we need to pretty print the JSON to ensure that every property is on a separate line
            // to assist tearoff properties to recognize incomplete types
            try
            {
                // Parse the JSON string using JsonNode
                JsonNode jsonNode  = JsonNode.Parse(jsonString);
                jsonPretty = jsonNode?.ToJsonString(new JsonSerializerOptions { WriteIndented = true });

                // Convert encoded text to display format
                jsonPretty = RestoreEncodedToText(jsonPretty);
            }
            catch (Exception ex)
            {
                // Same reporting as elsewhere: a syntax error adds a detailed entry, and every
                // failure adds the generic message and is logged.
                if (ex is JsonException jsonException)
                {
                    finalErrors.Add(new JsonScriptValidationError($"Detected a JSON syntax error at" +
                        $" line number: {jsonException.LineNumber} path: {jsonException.Path} details: {jsonException.Message}."));
                }

                finalErrors.Add(new JsonScriptValidationError($"Error occurred while pretty printing JSON."));
                mLogger.LogError(TraceCategory.STUDIO, ex, "JsonScriptValidator.PrettyPrint - error occurred when pretty printing the JSON string.");
            }

            errors = finalErrors;

            return jsonPretty;
        }

        /// <summary>
        /// Converts nullable types in a JSON schema string to either nullable or non-nullable types as specified.
        /// </summary>
        /// <remarks>This method modifies the schema by either adding the specified types to their
        /// nullable or non-nullable forms, depending on the value of typesToConvert. For example, if typesToConvert is
        /// SchemaValueType.String, the schema will be modified to allow "string" and "null" types.
        /// Similarly, if typesToConvert is SchemaValueType.Null, the schema will be modified to allow "null" and "string" types. 
        /// Only types in the schema that are not nullable or non-nullable will be modified, preserving the overall validity of the schema.
        /// If types such as object or array are specified, they will be added either way.</remarks>
        /// <param name="jsonSchemaString">A JSON schema string that defines the structure and types to be validated.</param>
        /// <param name="typesToConvert">A flags enumeration value indicating which schema types should be converted to their nullable form.</param>
        /// <param name="errors">When this method returns, contains a collection of errors that occurred during validation if the schema is
        /// invalid; otherwise, an empty collection.</param>
        /// <returns>A new JSON schema string with the specified types modified to nullable types, or null if the schema is
        /// invalid.</returns>
        /// <exception cref="ArgumentNullException">Thrown if jsonSchemaString is null, empty, or consists only of white-space characters.</exception>
        public string ConvertNullablesInSchema(string jsonSchemaString, SchemaValueType typesToConvert, out IEnumerable<JsonScriptValidationError> errors)
        {
            if (String.IsNullOrWhiteSpace(jsonSchemaString))
            {
                throw new ArgumentNullException(nameof(jsonSchemaString));
            }

            // The schema must pass the full IsSchemaValid check, code generation included, before
            // anything is rewritten. Its errors are the ones returned; on success the collection
            // is empty and the rewritten schema is produced.
            bool isSchemaValid = IsSchemaValid(jsonSchemaString, out errors);
            if (!isSchemaValid)
            {
                return null; // Schema is invalid, cannot convert
            }

            // Get the root JsonNode so that we can see any qualifying type arrays or types
            // that can be converted to nullable types. We need to, under the hood, add a null
            // entry to the array or convert the type to a type array.
            JsonNode rootNode = JsonNode.Parse(jsonSchemaString);
            if (rootNode == null)
            {
                return null; // Schema is invalid, cannot convert
            }

            // Convert nullables in the schema
            ConvertNullables(rootNode, typesToConvert);

            // The json schema root node is transformed at this point, so we need to update the jsonSchemaString to reflect the changes
            jsonSchemaString = rootNode.ToJsonString(new JsonSerializerOptions
            {
                // Indent the output for better readability
                TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
                WriteIndented = true
            });

            // Convert encoded text to display format
            jsonSchemaString = RestoreEncodedToText(jsonSchemaString);

            return jsonSchemaString;
        }

        /// <summary>
        /// Restores any Unicode escape sequences (such as "\u003E") in the specified string to their corresponding
        /// characters.
        /// </summary>
        /// <remarks>This method is useful for decoding JSON-encoded Unicode escape sequences,
        /// transforming them into their actual characters. Quotes, backslashes and control characters stay escaped.</remarks>
        /// <param name="jsonSchemaString">The input string potentially containing Unicode escape sequences in the form "\uXXXX", where XXXX are
        /// hexadecimal digits.</param>
        /// <returns>A new string with the Unicode escape sequences replaced by their corresponding characters.</returns>
        private string RestoreEncodedToText(string jsonSchemaString)
        {
            return Regex.Replace(jsonSchemaString, @"\\\\|\\u([0-9A-Fa-f]{4})", match =>
            {
                // Group 1 is absent only for the backslash-pair alternative, which is returned
                // unchanged.
                if (!match.Groups[1].Success)
                {
                    return match.Value;
                }
                string hex = match.Groups[1].Value;
                int codepoint = int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
                if (codepoint == '"' || codepoint == '\\' || codepoint < 0x20)
                {
                    return match.Value;
                }
                // Each escape yields one UTF-16 unit. A surrogate pair written as two consecutive
                // escapes is decoded half by half, and the two chars recombine in the output.
                return ((char)codepoint).ToString();
            });
        }


        /// <summary>
        /// Recursively converts nullable types within the specified JSON schema model.
        /// </summary>
        /// <param name="node">The schema model to update. Must be a valid instance containing type information that may be nullable.</param>
        private void ConvertNullables(JsonNode node, SchemaValueType typesToConvert)
        {
            // Only JsonObject nodes are processed, and recursion follows object properties alone.
            // A schema held inside an array, such as an allOf entry, is therefore not reached.
            if (node is not JsonObject model)
            {
                return;
            }

            // A type value that is an object is skipped. This covers "properties": {"type":
            // {...}}, where "type" names a property whose value is a schema rather than the type
            // keyword; the recursion below still visits that schema. Arrays go to the array
            // overload, and any other value is read as a string.
            if (model[TYPE_FIELD] != null && model[TYPE_FIELD] is not JsonObject)
            {
                JsonNode nodeValue = model[TYPE_FIELD];
                if (nodeValue is JsonArray jsonArray)
                {
                    ConvertToNullable(node, jsonArray, typesToConvert);
                }
                else
                {
                    string value = nodeValue.GetValue<string>();
                    ConvertToNullable(node, value, typesToConvert);
                }
            }

            // Recurse into nested objects
            foreach (KeyValuePair<string, JsonNode?> nodeProperty in node.AsObject())
            {
                // Recursively convert nullables in nested nodes
                ConvertNullables(nodeProperty.Value, typesToConvert);
            }
        }

        /// <summary>
        /// A single selected type becomes a two-element array with null last; for example "integer"
        /// with Integer set gives ["integer","null"]. Matching ignores case, and the original
        /// spelling is kept in the new array.
        /// </summary>
        private void ConvertToNullable(JsonNode node, string typeValue, SchemaValueType typesToConvert)
        {
            // Only change it if we're supposed to, and its one of the string types passed in (via bitmask)
            if (typeValue.EqualsIgnoreCase(STRING_TYPE) && typesToConvert.HasFlag(SchemaValueType.String) ||
                typeValue.EqualsIgnoreCase(INTEGER_TYPE) && typesToConvert.HasFlag(SchemaValueType.Integer) ||
                typeValue.EqualsIgnoreCase(NUMBER_TYPE) && typesToConvert.HasFlag(SchemaValueType.Number) ||
                typeValue.EqualsIgnoreCase(BOOLEAN_TYPE) && typesToConvert.HasFlag(SchemaValueType.Boolean) ||
                typeValue.EqualsIgnoreCase(OBJECT_TYPE) && typesToConvert.HasFlag(SchemaValueType.Object) ||
                typeValue.EqualsIgnoreCase(ARRAY_TYPE) && typesToConvert.HasFlag(SchemaValueType.Array))
            {
                JsonArray jsonArray = new JsonArray
                {
                    typeValue,
                    NULL_TYPE
                };

                node[TYPE_FIELD] = jsonArray;
                return;
            }

            // Reached only when the first branch did not apply. A name matching neither branch,
            // such as one that is not a primitive type, is left unchanged.
            if (typeValue.EqualsIgnoreCase(NULL_TYPE) && typesToConvert.HasFlag(SchemaValueType.Null))
            {
                // If its the null value and we want the non-nullable, convert it to string by default
                // They can always change it later using the type ellipsis.
                JsonArray jsonArray = new JsonArray
                {
                    STRING_TYPE,
                    typeValue
                };

                node[TYPE_FIELD] = jsonArray;
                return;
            }
        }

        /// <summary>
        /// Extends an existing type array rather than replacing it. For example
        /// ["string","integer"] with String set becomes ["string","integer","null"], while an array
        /// that already holds null gains nothing.
        /// </summary>
        private void ConvertToNullable(JsonNode node, JsonArray typeArray, SchemaValueType typesToConvert)
        {
            // Special case: change odd case types uses the STRING_TYPE as the default converted non-nullable type
            if (typeArray.Count == 1 && JsonArrayHasValue(typeArray, NULL_TYPE) && typesToConvert.HasFlag(SchemaValueType.Null))
            {
                typeArray.Add(STRING_TYPE);
            }
            // Only change it if we're supposed to, and its one of the string types passed in (via bitmask)
            if (JsonArrayHasValue(typeArray, STRING_TYPE) && typesToConvert.HasFlag(SchemaValueType.String) ||
                JsonArrayHasValue(typeArray, INTEGER_TYPE) && typesToConvert.HasFlag(SchemaValueType.Integer) ||
                JsonArrayHasValue(typeArray, NUMBER_TYPE) && typesToConvert.HasFlag(SchemaValueType.Number) ||
                JsonArrayHasValue(typeArray, BOOLEAN_TYPE) && typesToConvert.HasFlag(SchemaValueType.Boolean) ||
                JsonArrayHasValue(typeArray, OBJECT_TYPE) && typesToConvert.HasFlag(SchemaValueType.Object) ||
                JsonArrayHasValue(typeArray, ARRAY_TYPE) && typesToConvert.HasFlag(SchemaValueType.Array))
            {
                if (!JsonArrayHasValue(typeArray, NULL_TYPE))
                {
                    typeArray.Add(NULL_TYPE);
                }
            }

            node[TYPE_FIELD] = typeArray;
        }

        /// <summary>
        /// Case-insensitive membership test. Each element is read with GetValue&lt;string&gt;, so
        /// this expects a type array made only of strings.
        /// </summary>
        private bool JsonArrayHasValue(JsonArray array, string value)
        {
            foreach (JsonNode jsonNode in array)
            {
                if (jsonNode.GetValue<string>().EqualsIgnoreCase(value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens the hierarchical evaluation tree into errors in depth-first order. It adds this
        /// node's own errors, then each child's errors, then recurses into a child's children only
        /// when that child failed. Each entry uses the instance location as Path and a null line.
        /// For example, a string at /age where an integer is required gives "Error found at /age:
        /// &lt;message&gt;.".
        /// </summary>
        private void GetAllDetails(EvaluationResults results, List<JsonScriptValidationError> errors)
        {
            if (results.Errors != null)
            {
                foreach (var error in results.Errors)
                {
                    errors.Add(new JsonScriptValidationError($"Error found at {results.InstanceLocation}: {error.Value}.", null, results.InstanceLocation.ToString()));
                }
            }

            if (results.Details != null)
            {
                foreach (var detail in results.Details)
                {
                    if (detail.Errors != null)
                    {
                        foreach (var error in detail.Errors)
                        {
                            errors.Add(new JsonScriptValidationError($"Error found at {detail.InstanceLocation}: {error.Value}.", null, detail.InstanceLocation.ToString()));
                        }
                    }

                    // Children of a passing node are not visited, so nested results under
                    // successful branches never add entries.
                    if (!detail.IsValid && detail.Details != null)
                    {
                        foreach (var innerDetail in detail.Details)
                        {
                            GetAllDetails(innerDetail, errors);
                        }
                    }
                }
            }
        }
    }
}
