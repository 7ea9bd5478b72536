/*
 * Turns a JSON schema string into C# source for classes and enums, placed in a namespace the
 * caller chooses. GenerateJsonClassesSource parses the schema with NJsonSchema, picks a root class
 * name from the schema titles, and has the NJsonSchema C# generator emit one file.
 * RearrangeClassDefinitions then parses that text with Roslyn and rebuilds the namespace with
 * every class followed by every enum. It normalizes the whitespace and swaps the first class with
 * the class named like the root, so the root class comes first. Input that yields no class
 * declarations gives an empty string.
 */
using NJsonSchema;
using NJsonSchema.CodeGeneration.CSharp;
using Torrovio.RaltaRix;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Torrovio.Controls.Extensions;

namespace Torrovio.Scripting.Design.CodeGenerators
{
    public interface IJsonCodeGenerator
    {
        string GenerateJsonClassesSource(string namespaceName, string schemaJson);
    }

    /// <summary>
    /// The class holds no fields besides a constant, so one shared singleton instance can serve
    /// every call.
    /// </summary>
    [Service(typeof(IJsonCodeGenerator), ServiceType.Singleton, SupportedContainers.Agent)]
    public class JsonCodeGenerator : IJsonCodeGenerator
    {
        #region Constants
        /// <summary>
        /// Used as the root name when neither schema title is a usable identifier, and then also
        /// matched when searching for the root class.
        /// </summary>
        private const string DEFAULT_ROOT_CLASS_NAME = "Anonymous";
        #endregion

        #region Public Methods
        /// <summary>
        /// Both arguments are rejected with ArgumentNullException when they are null, empty or only
        /// whitespace.
        /// </summary>
        public string GenerateJsonClassesSource(string namespaceName, string schemaJson)
        {
            // Validate parameters
            if (String.IsNullOrWhiteSpace(namespaceName))
            {
                throw new ArgumentNullException("namespaceName");
            }
            if (String.IsNullOrWhiteSpace(schemaJson))
            {
                throw new ArgumentNullException("schemaJson");
            }

            // Turn the json string into IJsonSchema C# class instances
            var schema = JsonSchema.FromJsonAsync(schemaJson).Result;

            // Initialize generator object
            var generator = new CSharpGenerator(schema);

            // First we need to figure out the root itself class name
            var rootClassName = String.Empty;
            // A title counts only if it holds nothing but ASCII letters, digits and underscores.
            // For example, "Order_Item" is used, while "Order Item" falls through to the title of
            // the schema that ActualSchema resolves to, and then to the default.
            if (!String.IsNullOrWhiteSpace(schema.Title) && Regex.IsMatch(schema.Title, "^[a-zA-Z0-9_]*$"))
            {
                // Root schema has a valid title attribute
                rootClassName = schema.Title;
            }
            else if (!String.IsNullOrWhiteSpace(schema.ActualSchema.Title) && Regex.IsMatch(schema.ActualSchema.Title, "^[a-zA-Z0-9_]*$"))
            {
                // Root schema actual schema has a valid title attribute
                rootClassName = schema.ActualSchema.Title;
            }
            else
            {
                // Root schema has no title attribute
                rootClassName = DEFAULT_ROOT_CLASS_NAME;
            }

            // Generate class source code and look for the (sub)root class
            var classesString = RearrangeClassDefinitions(namespaceName, generator.GenerateFile(), rootClassName);

            // Done
            return classesString;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the regenerated source, or an empty string when the generated code declares no
        /// class.
        /// </summary>
        private string RearrangeClassDefinitions(string namespaceName, string code, string rootClassName)
        {
            // We will rearrange the source code so the root class is the first
            // one - not in terms of the namespace but in terms of the code base

            // Get code root and namespace

            CSharpParseOptions options = new CSharpParseOptions(languageVersion: LanguageVersion.Default);

            SyntaxTree parseTree = CSharpSyntaxTree.ParseText(code, options);
            SyntaxNode codeRoot = parseTree.GetRoot();

            // DescendantNodes walks the whole tree, so class declarations at any nesting depth are
            // collected, in document order.
            var classes = from SyntaxNode n in codeRoot.DescendantNodes()
                where n is ClassDeclarationSyntax
                select n as ClassDeclarationSyntax;
            var classesArray = classes.ToArray();
            if (classesArray.Length == 0)
            {
                // No classes - so nothing to be done
                return String.Empty;
            }

            var enums = from SyntaxNode n in codeRoot.DescendantNodes()
                        where n is EnumDeclarationSyntax
                        select n as EnumDeclarationSyntax;
            var enumsArray = enums.ToArray();

            var codeNamespace = (from SyntaxNode n in codeRoot.DescendantNodes()
                                 where n is NamespaceDeclarationSyntax
                                 select n as NamespaceDeclarationSyntax)
                                 .FirstOrDefault() as NamespaceDeclarationSyntax;
            // The caller's namespace name replaces the one the generator used.
            var newNamespace = SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName(namespaceName))
                                            .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed)
                                            .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed);
            // Classes are added before enums, so in the output every class precedes every enum,
            // whatever order the generator used.
            newNamespace = newNamespace.AddMembers(classesArray);
            newNamespace = newNamespace.AddMembers(enumsArray);
            // ReplaceNode puts the rebuilt namespace in place of the first namespace found.
            // NormalizeWhitespace then re-indents with four spaces and CRLF line endings.
            codeRoot = codeRoot.ReplaceNode(codeNamespace, newNamespace).
                                          NormalizeWhitespace("    ", SyntaxFactory.CarriageReturnLineFeed.ToFullString());

            // Find the root class - generator puts it at the end of the namespace
            var globalClasses = from SyntaxNode n in codeRoot.DescendantNodes()
                where n is ClassDeclarationSyntax
                select n;

            // First class in order
            var firstClass = globalClasses.FirstOrDefault();

            // Root class
            var rootClass = (from SyntaxNode n in globalClasses
                where n is ClassDeclarationSyntax c && c.Identifier.Text.EqualsIgnoreCase(rootClassName)
                select n).FirstOrDefault();

            // No class name matched the root name, even ignoring case, so the normalized code
            // keeps its generated class order.
            if (rootClass == null)
            {
                // Root class not found - keep the order as generated
                return codeRoot.ToFullString();
            }

            // Replace classes
            codeRoot = codeRoot.ReplaceNodes(new[] {firstClass, rootClass}, (original, _) => original == firstClass ? rootClass : firstClass);

            // Return source code
            return codeRoot.ToFullString();
        }
        #endregion
    }
}
