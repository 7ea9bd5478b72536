using System.Collections.Generic;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.Workspace.Templates
{
    /// <summary>
    /// Processes template file contents by expanding tokens and handling naming constraints.
    /// </summary>
    public interface ITemplateProcessor
    {
        /// <summary>
        /// Expands template tokens in the given content.
        /// </summary>
        /// <param name="content">The file content to process.</param>
        /// <param name="replacements">Dictionary of token names to replacement values.</param>
        /// <param name="rawValues">Token names whose values are used as given, without escaping.</param>
        /// <returns>Content with all tokens replaced.</returns>
        string Expand(string content, IDictionary<string, string> replacements, IEnumerable<string> rawValues);

        /// <summary>
        /// Returns the set of characters not permitted in a C# identifier.
        /// </summary>
        char[] GetInvalidChars();
    }

    /// <summary>
    /// The processor of the default template, the one files are made with.
    /// </summary>
    public interface IDefaultTemplateProcessor : ITemplateProcessor
    {
    }

    /// <summary>
    /// Factory for creating template processors appropriate to a wizard category.
    /// </summary>
    public interface ITemplateProcessorFactory
    {
        /// <summary>
        /// Creates the processor for the specified wizard type.
        /// </summary>
        /// <param name="wizardType">The wizard category to create a processor for.</param>
        /// <returns>A processor if one is registered for the type; otherwise <see langword="null"/>.</returns>
        ITemplateProcessor? CreateTemplateProcessor(TemplateWizardType wizardType);
    }

    /// <summary>
    /// Extracts token values from a template's properties collection.
    /// </summary>
    public interface ITemplateTokenExtractor
    {
        /// <summary>
        /// Extracts all recognized token values from the template.
        /// </summary>
        /// <param name="template">The template to extract tokens from.</param>
        /// <returns>Dictionary of token names to their parsed values.</returns>
        IDictionary<string, string> Extract(TemplateModel template);
    }

    /// <summary>
    /// Validates that a template exists and has all required properties.
    /// </summary>
    public interface ITemplateValidator
    {
        /// <summary>
        /// Validates the template and its template file.
        /// </summary>
        /// <param name="template">The template to validate.</param>
        /// <param name="path">The directory containing the template file.</param>
        /// <param name="error">When validation fails, contains the error message.</param>
        /// <returns>True if valid; otherwise false.</returns>
        bool IsValid(TemplateModel template, string? path, out string? error);
    }
}
