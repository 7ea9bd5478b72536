/*
 * Rewrites a parsed script so it can be compiled for deployment. It adds a using for
 * Torrovio.Scripting, tags the first class in the file with a ScriptId attribute that holds the
 * script's ID, and wraps that class in a namespace derived from the ID when the file declares
 * none. Roslyn trees are immutable, so every step returns a new root that the next step must use,
 * and the result is a new syntax tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Torrovio.Design;
using Torrovio.Shared;

namespace Torrovio.Scripting.Design.Services
{
    [Torrovio.RaltaRix.Service(typeof(IDeploymentSyntaxService), Torrovio.RaltaRix.ServiceType.DesignTime)]
    public class DeploymentSyntaxService : IDeploymentSyntaxService
    {
        private readonly ILogger mLogger;

        public DeploymentSyntaxService(ILogger logger)
        {
            mLogger = logger;
        }

        public SyntaxTree ApplyDeploymentSyntax(string scriptId, string scriptFile, SyntaxTree syntaxTree)
        {
            // All three arguments are required, and blank IDs or file names are rejected the same
            // way as null ones.
            if (string.IsNullOrWhiteSpace(scriptId))
            {
                throw new ArgumentNullException(nameof(scriptId));
            }

            if (string.IsNullOrWhiteSpace(scriptFile))
            {
                throw new ArgumentNullException(nameof(scriptFile));
            }

            if (syntaxTree == null)
            {
                throw new ArgumentNullException(nameof(syntaxTree));
            }

            //Add using
            //using Torrovio.Scripting;
            CompilationUnitSyntax root = syntaxTree.GetRoot() as CompilationUnitSyntax;
            UsingDirectiveSyntax @using = SyntaxFactory.UsingDirective(SyntaxFactory.ParseName("Torrovio.Scripting"))
                                                            .NormalizeWhitespace("    ", "\r\n")
                                                            .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed)
                                                            .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed);
            // The class is searched for in this new root so that the later ReplaceNode calls find
            // it in the same tree.
            root = root.AddUsings(@using);

            ClassDeclarationSyntax classDeclaration = root.DescendantNodes().FirstOrDefault(n => n is ClassDeclarationSyntax) as ClassDeclarationSyntax;
            if (classDeclaration == null)
            {
                mLogger.LogWarning<DeploymentSyntaxService>(StudioLoggerConsts.SCRIPT, $"Script does not contain class declaration. File: '{scriptFile}'");
                // Returning the input tree here means the added using is not kept for scripts
                // without a class.
                return syntaxTree;
            }

            //Add Attribute to class
            //[ScriptId("1db6dead-4660-45b8-a6bf-879ee2028c9d")]
            NameSyntax attributeName = SyntaxFactory.ParseName("ScriptId");
            // Building the literal through SyntaxFactory escapes quotes and backslashes in the ID,
            // so the argument text stays a valid C# string.
            string arg = SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(scriptId))
                                      .ToFullString();
            AttributeArgumentListSyntax attributeArgumentList = SyntaxFactory.ParseAttributeArgumentList($"({arg})");
            AttributeSyntax attribute = SyntaxFactory.Attribute(attributeName, attributeArgumentList);

            SyntaxTriviaList leadingTrivia = classDeclaration.GetLeadingTrivia();
            SyntaxTrivia innerTrivia = leadingTrivia.LastOrDefault(x => x.IsKind(SyntaxKind.WhitespaceTrivia));
            AttributeListSyntax attrList = SyntaxFactory.AttributeList(SyntaxFactory.SingletonSeparatedList(attribute))
                                                        .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed);
            // Order matters here. The class's indentation, its last whitespace trivia, is put on
            // its first token before the attribute list exists, so it ends up after the new
            // attribute's line break. The final WithLeadingTrivia then lands on the attribute's
            // bracket, which gives the attribute the class's original position.
            ClassDeclarationSyntax newNode = classDeclaration.WithoutLeadingTrivia()
                                                             .WithLeadingTrivia(innerTrivia)
                                                             .AddAttributeLists(attrList)
                                                             .WithLeadingTrivia(leadingTrivia);

            //Add namespace to script if missing
            //namespace  _12c05b34c40a435d9024c052ecc4c51e
            IEnumerable<SyntaxNode> namespaces = root.DescendantNodes().Where(n => n is NamespaceDeclarationSyntax);
            if (namespaces.Any())
            {
                SyntaxNode namespaceNode = namespaces.First();
                // Only the first namespace is rewritten: the class is swapped inside it, then that
                // namespace is swapped into the root.
                SyntaxNode replaceNode = namespaceNode.ReplaceNode(classDeclaration, newNode);
                root = root.ReplaceNode(namespaceNode, replaceNode);
            }
            else
            {
                // Drops backslashes and hyphens from the ID and prefixes an underscore when the
                // result starts with a digit, since names cannot; for example "4f-a1" becomes
                // "_4fa1".
                string tempNamespace = scriptId.Replace(@"\", string.Empty)
                                               .Replace("-", string.Empty);
                if (tempNamespace.Length > 0 && char.IsDigit(tempNamespace[0]))
                {
                    tempNamespace = "_" + tempNamespace;
                }
                NamespaceDeclarationSyntax namespaceNode = SyntaxFactory.NamespaceDeclaration(SyntaxFactory.ParseName(tempNamespace))
                                                                  .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed)
                                                                  .WithTrailingTrivia(SyntaxFactory.CarriageReturnLineFeed) as NamespaceDeclarationSyntax;
                namespaceNode = namespaceNode.AddMembers(newNode);

                // The whole root is reformatted because the new namespace node carries no
                // indentation of its own.
                root = root.ReplaceNode(classDeclaration, namespaceNode)
                           .NormalizeWhitespace("    ", "\r\n");
            }

            return root.SyntaxTree;
        }
    }
}
