/*
 * Merges the using directives and methods of one C# source text into another, working on syntax
 * trees parsed through the injected compilation service. Each method found anywhere in the new
 * code is renamed if its name clashes with an existing parent method, then appended to the
 * parent's first class, and the merged text is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Services;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// Registered as one shared instance; its only state is the compilation service given to the
    /// constructor.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IScriptMergerService), ServiceType.Singleton, SupportedContainers.Process)]
    public class ScriptMergerService : IScriptMergerService
    {
        private readonly ICompilationService mCompilationService;
        
        public ScriptMergerService(ICompilationService compilationService) 
        {
            mCompilationService = compilationService;
        }

        /// <summary>
        /// Both texts must be non-blank, so whitespace-only input also throws
        /// ArgumentNullException. newMethodNames receives the final names in the order the methods
        /// appear in newCode.
        /// </summary>
        public string MergeScriptMethods(string parentCode, string newCode, out List<string> newMethodNames)
        {
            if (string.IsNullOrWhiteSpace(parentCode))
                throw new ArgumentNullException("parentCode");
            
            if (string.IsNullOrWhiteSpace(newCode))
                throw new ArgumentNullException("newCode");
            
            newMethodNames = new List<string>();

            CompilationUnitSyntax parentAST = (CompilationUnitSyntax)mCompilationService.Parse(parentCode).GetRoot();
            CompilationUnitSyntax newAST = (CompilationUnitSyntax)mCompilationService.Parse(newCode).GetRoot();

            IEnumerable<UsingDirectiveSyntax> parentUsings = parentAST.DescendantNodes().OfType<UsingDirectiveSyntax>();
            IEnumerable<UsingDirectiveSyntax> toAddUsings = newAST.DescendantNodes().OfType<UsingDirectiveSyntax>();
            foreach (UsingDirectiveSyntax toAddUsing in toAddUsings)
            {
                // Usings are matched on the text of their name only, so an alias or static using
                // with the same name counts as already present.
                string toAddUsingName = toAddUsing.WithoutTrailingTrivia().Name.GetText().ToString();
                if (!parentUsings.Any(u => u.WithoutTrailingTrivia().Name.GetText().ToString() == toAddUsingName))
                {
                    parentAST = parentAST.AddUsings(toAddUsing);
                }
            }

            IEnumerable<MethodDeclarationSyntax> parentMethods = parentAST.DescendantNodes().OfType<MethodDeclarationSyntax>();
            IEnumerable<MethodDeclarationSyntax> toAddMethods = newAST.DescendantNodes().OfType<MethodDeclarationSyntax>();
            
            // First() throws InvalidOperationException when the parent declares no class, and
            // every merged method lands in this class even if newCode spreads them over several.
            ClassDeclarationSyntax targetClass = parentAST.DescendantNodes()
                                                          .OfType<ClassDeclarationSyntax>()
                                                          .First();

            foreach (MethodDeclarationSyntax toAddMethod in toAddMethods)
            {
                string baseName = toAddMethod.Identifier.ToString();
                int count = 1;
                string uniqueName = baseName;
                
                // Adds a numeric suffix until no parent method has the name: with Run and Run_1
                // present, a new Run becomes Run_2.
                while (parentMethods.Any(m => m.Identifier.ToString() == uniqueName))
                {
                    uniqueName = string.Format("{0}_{1}", baseName, count++);
                }
                
                newMethodNames.Add(uniqueName);
                
                MethodDeclarationSyntax methodToAdd = toAddMethod.WithIdentifier(SyntaxFactory.Identifier(uniqueName));

                // Ensure proper line breaks between methods
                var leadingTrivia = methodToAdd.GetLeadingTrivia();
                // The line break goes ahead of any existing leading trivia, so the method's own
                // comments and indentation are kept.
                var newTrivia = leadingTrivia.Insert(0, SyntaxFactory.CarriageReturnLineFeed);
                methodToAdd = methodToAdd.WithLeadingTrivia(newTrivia);

                targetClass = targetClass.AddMembers(methodToAdd);
            }

            // After AddMembers, targetClass is a new node outside parentAST, so the original class
            // is found again to give ReplaceNode a node that is in the tree.
            ClassDeclarationSyntax parentClass = parentAST.DescendantNodes()
                                                          .OfType<ClassDeclarationSyntax>()
                                                          .First();
            parentAST = parentAST.ReplaceNode(parentClass, targetClass);

            return parentAST.ToFullString();
        }
    }
}
