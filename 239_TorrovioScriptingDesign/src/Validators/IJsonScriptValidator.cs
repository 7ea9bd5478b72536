using Json.Schema;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Torrovio.Scripting.Design.Validators
{
    /// <summary>
    /// Validates Json strings against the Json Schema specification
    /// </summary>
    public interface IJsonScriptValidator
    {
        /// <summary>
        /// The valid schema types
        /// </summary>
        IEnumerable<SchemaValueType> ValidTypes { get; }

        /// <summary>
        /// Validates a schema against the json schema spec
        /// </summary>
        /// <param name="schemaString">the schema string to validate</param>
        /// <param name="errors">the validation errors, if any</param>
        /// <returns>true for a valid schema, false otherwise</returns>
        bool IsSchemaValid(string schemaString, out IEnumerable<JsonScriptValidationError> errors);

        /// <summary>
        /// Validates a json string against a schema
        /// </summary>
        /// <param name="jsonSchemaString">the schema to validate against</param>
        /// <param name="jsonString">the json to validate</param>
        /// <param name="errors">the validation errors</param>
        /// <returns>true if the json passes validation</returns>
        bool IsJsonValid(string jsonSchemaString, string jsonString, out IEnumerable<JsonScriptValidationError> errors);

        /// <summary>
        /// Pretty print a json string 
        /// </summary>
        /// <param name="jsonString">the json to validate and pretty print</param>
        /// <param name="errors">the validation errors if the json is badly formated</param>
        /// <returns>the formatted json if the json argument passed in is valid, an empty string otherwise</returns>
        string PrettyPrint(string jsonString, out IEnumerable<JsonScriptValidationError> errors);

        /// <summary>
        /// Updates a json schema for type safety checks. The schema argument must already
        /// be a valid Json Schema.
        /// </summary>
        /// <param name="jsonSchemaString">the schema to convert</param>
        /// <param name="typesToConvert">the types to convert</param>
        /// <param name="errors">any conversion errors</param>
        /// <returns>the new schema</returns>
        string ConvertNullablesInSchema(string jsonSchemaString, SchemaValueType typesToConvert, out IEnumerable<JsonScriptValidationError> errors);
    }
}
