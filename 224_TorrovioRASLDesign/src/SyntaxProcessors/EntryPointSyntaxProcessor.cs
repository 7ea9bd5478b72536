/*
 * Reconciles the designer canvas with an entry point declaration. It reuses or creates the single
 * entry point block and sets its method name. It then brings the exit point blocks in line with
 * the declared exit names or, when no names are declared, with whether any output parameter
 * exists, and removes installed exit blocks left unused. Parameters without a modifier keyword are
 * synced onto the entry point block, and parameters with one are synced onto the first kept exit
 * block; both syncs match existing fittings by name or alias, retype them, add missing ones and
 * drop leftovers. Every kept block is registered with the session against a syntax node, and the
 * entry point block is returned as the start of the chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.SyntaxProcessors
{
    /// <summary>
    /// Registered as a singleton IEntryPointSyntaxProcessor for the design editor container.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IEntryPointSyntaxProcessor), ServiceType.Singleton, SupportedContainers.DesignEditor)]
    public class EntryPointSyntaxProcessor: BaseSyntaxProcessor<EntryPointSyntax>, IEntryPointSyntaxProcessor
    {
        /// <summary>
        /// Turns the parameter type names written in the syntax into Type objects for both input
        /// and output fittings.
        /// </summary>
        private readonly ITypeResolutionService mTypeResolutionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntryPointSyntaxProcessor"/> class.
        /// </summary>
        /// <param name="memberService">The member service.</param>
        /// <param name="typeResolutionService">The type resolution service.</param>
        public EntryPointSyntaxProcessor(IMemberService memberService, ITypeResolutionService typeResolutionService)
            :base(memberService)
        {
            mTypeResolutionService = typeResolutionService;
        }

        /// <summary>
        /// Implementations should process the given syntax and return the starting point of a chain of connection blocks
        /// corresponding to the specified syntax.
        /// </summary>
        /// <param name="entryPointSyntax">The syntax that should be processed.</param>
        /// <returns>
        /// The starting point of a chain of connection blocks corresponding to the specified syntax.
        /// </returns>
        protected internal override IConnectionBlock InternalProcessSyntax(EntryPointSyntax entryPointSyntax)
        {
            // Create the entry point block (if one doesn't already exist on the canvas)
            IEntryPointBlock entryPointBlock = Session.Designer.GetBlocks().OfType<IEntryPointBlock>().SingleOrDefault()
                                               ?? Session.Designer.CreateEntryPointBlock();
            // The block is registered against this syntax whether it was reused or newly created.
            // SingleOrDefault above throws if the canvas holds more than one entry point block, so
            // at most one may exist.
            Session.AddBlock(entryPointBlock, entryPointSyntax);

            // Set the method name
            entryPointBlock.MethodName = entryPointSyntax.Identifier.Value;

            // Set out the parameters
            IEnumerable<ParameterDeclarationSyntax> parameterDeclarations =
                entryPointSyntax.ParameterList.SyntaxParts.Where(s => s is ParameterDeclarationSyntax).Cast<ParameterDeclarationSyntax>();

            // Create the exit point block (if one doesn't already exist on the canvas)
            IList<IExitPointBlock> installedExitPointBlocks = Session.Designer.GetBlocks().OfType<IExitPointBlock>().ToList();

            // Holds the exit point blocks this declaration keeps. Installed blocks absent from
            // this list are deleted below, and only its first element receives the output
            // parameters.
            List<IExitPointBlock> exitPointBlocks = new List<IExitPointBlock>();

            // If exit points were declared, create them - if they don't already exist on the canvas
            if (entryPointSyntax.ExitPointIdentifiers != null && entryPointSyntax.ExitPointIdentifiers.Identifiers.Any())
            {
                // Declared names with no block on the canvas wait here and are created only after
                // every declared name has been checked against the installed snapshot.
                List<IdentifierSyntax> missingExitPoints = new List<IdentifierSyntax>();
                foreach (IdentifierSyntax exitPointIdentifier in entryPointSyntax.ExitPointIdentifiers.Identifiers)
                {
                    // The name match is exact and case-sensitive. SingleOrDefault throws if two
                    // installed exit blocks share the name.
                    IExitPointBlock exitPointBlock =
                        installedExitPointBlocks.SingleOrDefault(b => b.ExitPointName == exitPointIdentifier.Value);

                    if (exitPointBlock != null)
                    {
                        // A reused block is registered against its own identifier syntax, while
                        // newly created ones below are registered against the whole entry point
                        // syntax.
                        Session.AddBlock(exitPointBlock, exitPointIdentifier);
                        exitPointBlocks.Add(exitPointBlock);
                    }
                    else
                    {
                        missingExitPoints.Add(exitPointIdentifier);
                    }
                }

                foreach (IdentifierSyntax missingExitPoint in missingExitPoints)
                {
                    IExitPointBlock exitPointBlock =
                            Session.Designer.CreateExitPointBlock();
                    // New blocks take their name straight from the identifier value.
                    exitPointBlock.ExitPointName = missingExitPoint.Value;
                    exitPointBlocks.Add(exitPointBlock);
                    Session.AddBlock(exitPointBlock, entryPointSyntax);
                }
            }
            else if (parameterDeclarations.Any(p => p.ModifierKeyword != null))
            {
                // If there's no named exit points, create a single exit point block if there are output parameters, but only once
                IExitPointBlock exitPointBlock = installedExitPointBlocks.FirstOrDefault() ?? Session.Designer.CreateExitPointBlock();
                // Example: with no named exits, a parameter carrying a modifier keyword, and two
                // unnamed exit blocks installed, the first is reused and the second falls to the
                // removal loop below.
                exitPointBlocks.Add(exitPointBlock);
                Session.AddBlock(exitPointBlock, entryPointSyntax);
            }

            // Remove any existing exit point blocks that are no longer declared
            foreach (IExitPointBlock exitPointBlock in installedExitPointBlocks.Where(b => !exitPointBlocks.Contains(b)).ToList())
            {
                // The ToList on the query snapshots the candidates, so removing from
                // installedExitPointBlocks inside the loop does not alter the sequence being
                // enumerated. With no declared exits and no modifier keywords, exitPointBlocks is
                // empty and every installed exit block goes.
                Session.Designer.RemoveBlock(exitPointBlock);
                installedExitPointBlocks.Remove(exitPointBlock);
            }

            // Update the input parameters
            UpdateInputParams(parameterDeclarations, entryPointBlock);

            // Update the output parameters
            IExitPointBlock firstExitPointBlock = exitPointBlocks.FirstOrDefault();
            // With several named exits, only the first receives output fittings. With none kept,
            // no output sync happens at all.
            if (firstExitPointBlock != null)
            {
                UpdateOutputParams(parameterDeclarations, firstExitPointBlock);
            }

            // The entry point block is the chain's start whatever happened to the exit blocks.
            return entryPointBlock;
        }

        /// <summary>
        /// Updates the input parameters of the block based on the specified parameter declarations.
        /// </summary>
        /// <param name="paramDeclList">The param decl list.</param>
        /// <param name="entryPointBlock">The IL action header block.</param>
        private void UpdateInputParams(IEnumerable<ParameterDeclarationSyntax> paramDeclList, IEntryPointBlock entryPointBlock)
        {
            // Identify the already defined input parameter fittings
            List<IParamFitting> inputParams = entryPointBlock.GetFittings().Where(f => !f.ParamInfo.IsOut).ToList();

            // For every parameter declaration that is NOT an output parameter, update the designer.
            foreach (ParameterDeclarationSyntax paramSyntax in paramDeclList.Where(p => p.ModifierKeyword == null))
            {
                // Resolve the type for the parameter
                Type parameterType = mTypeResolutionService.GetType(paramSyntax.ParameterTypeName.Value);

                // Get the name of the parameters
                string paramName = paramSyntax.ParameterName.Value;

                // Find an existing var syntax-backed fitting, if any
                IParamFitting fitting = GetMatchingFitting(inputParams, paramSyntax);
                // Only fittings still listed in inputParams can match, and each matched one is
                // removed from the list afterwards, so an existing fitting is claimed by at most
                // one declaration. Removing a newly added fitting, which was never listed, changes
                // nothing.
                if (fitting != null)
                {
                    // If a matching fitting already exists
                    // If the input parameter properties are different, update
                    if (fitting.ParamInfo.ParameterType != parameterType)
                    {
                        fitting.ChangeType(parameterType, true);
                    }
                }
                else
                {
                    // Add a new input fitting
                    fitting = entryPointBlock.AddParam(paramName, parameterType);
                }

                // Remove the fitting from index
                inputParams.Remove(fitting);
            }

            // Remove all parameters that were not found in the header declaration.
            inputParams.ForEach(entryPointBlock.RemoveFitting);
        }

        /// <summary>
        /// Updates the output parameters based on the specified parameter declarations.
        /// </summary>
        /// <param name="paramDeclList">The param decl list.</param>
        /// <param name="exitPointBlock">The IL action end block.</param>
        private void UpdateOutputParams(IEnumerable<ParameterDeclarationSyntax> paramDeclList, IExitPointBlock exitPointBlock)
        {
            // Identify the already defined output parameters in the block
            List<IParamFitting> outputParams = exitPointBlock.GetFittings().Where(f => f.ParamInfo.IsOut).ToList();

            // For every parameter declaration that IS an output parameter, update the designer.
            foreach (ParameterDeclarationSyntax paramSyntax in paramDeclList.Where(p => p.ModifierKeyword != null))
            {
                // Resolve the type for the parameter
                Type parameterType = mTypeResolutionService.GetType(paramSyntax.ParameterTypeName.Value);

                // Get the name of the parameters
                string paramName = paramSyntax.ParameterName.Value;

                // Special case the "result" as the fitting should exist on the exit point block already
                if (paramName.Equals("Result", StringComparison.OrdinalIgnoreCase))
                {
                    // The "result"'s return type is void (cheeky)
                    // The exit point block initializes to this type, so no work needs to be done as no fitting will be created 
                    if (parameterType == typeof(void)) continue;

                    // A non-void Result retypes the exit block's built-in result fitting, and the
                    // continue skips the matching below. The name test ignores case, so a
                    // declaration named result or RESULT also lands here.
                    IParamFitting resultFitting = exitPointBlock.GetResultFitting();
                    resultFitting.ChangeType(parameterType, true);
                    continue;
                }

                // Find an existing var syntax-backed fitting, if any
                IParamFitting fitting = GetMatchingFitting(outputParams, paramSyntax);
                // As with inputs, a matched fitting is removed from outputParams afterwards, and
                // whatever remains after the loop is removed from the block.
                if (fitting != null)
                {
                    // If a matching fitting already exists
                    // If the output parameter properties are different, update
                    if (fitting.ParamInfo.ParameterType != parameterType)
                    {
                        fitting.ChangeType(parameterType, true);
                    }
                }
                else
                {
                    // Add a new output fitting
                    fitting = exitPointBlock.AddParam(paramName, parameterType);
                }

                // Remove the fitting from index
                outputParams.Remove(fitting);
            }

            // Remove all parameters that were not found in the header declaration.
            outputParams.ForEach(exitPointBlock.RemoveFitting);
        }

        /// <summary>
        /// Gets the "matching" fitting, an existing shadow parameter that matches the input syntax.
        /// </summary>
        /// <param name="fittings">The existing shadow parameters that may match the syntax given.</param>
        /// <param name="paramSyntax">The parameter syntax to check against.</param>
        /// <returns>The matching fitting (if any), otherwise null.</returns>
        private IParamFitting GetMatchingFitting(IEnumerable<IParamFitting> fittings, ParameterDeclarationSyntax paramSyntax)
        {
            // Iterate through the shadows and match the same variable name, then break.
            foreach (IParamFitting shadow in fittings.Where(f => (!f.ParamInfo.IsOut && paramSyntax.ModifierKeyword == null) ||
                                                                 ( f.ParamInfo.IsOut && paramSyntax.ModifierKeyword != null)))
            {
                // Match on the parameter name
                if (shadow.ParamInfo.Name.Equals(paramSyntax.ParameterName.Value, StringComparison.OrdinalIgnoreCase))
                {
                    // The filter keeps only fittings whose direction agrees with the declaration:
                    // in-fittings for declarations without a modifier keyword and out-fittings for
                    // those with one. The name test ignores case, so a declaration named count
                    // claims an existing fitting named Count.
                    return shadow;
                }

                // check for alias values
                var alias = shadow.ParamInfo as DynamicParameterInfo;
                // Only a ParamInfo that is a DynamicParameterInfo can also match through its
                // AliasName, again ignoring case. Other ParamInfo types fall through to the next
                // fitting.
                if (alias != null && alias.AliasName.Equals(paramSyntax.ParameterName.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return shadow;
                }
            }

            // Null tells the caller to add a new fitting for this declaration.
            return null;
        }
    }
}
