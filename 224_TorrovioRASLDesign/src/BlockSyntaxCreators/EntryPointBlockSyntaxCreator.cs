/*
 * Turns the document's entry point block into an entry point declaration with a parameter list, an
 * optional list of named exit points and a body. Parameters come from the entry point's own
 * parameters, and a non-void return type adds an out Result. The exit point blocks found in the
 * whole session document decide whether exit names are listed. The body is then filled with type
 * proxies, pushed data and the execution chain from the default out port, in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = global::Torrovio.RASL.Syntax.Syntax;

    /// <summary>
    /// Implements <see cref="IEntryPointBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IEntryPointBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class EntryPointBlockSyntaxCreator : BaseBlockSyntaxCreator<EntryPoint>, IEntryPointBlockSyntaxCreator
    {
        /// <summary>
        /// Gets a value indicating whether this instance handles child processing.
        /// </summary>
        protected internal override bool HandlesChildProcessing => true;

        /// <summary>
        /// Internals the create block syntax.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IEntryPoint entryPoint = (IEntryPoint)block.Connectable;

            // Becomes true once any parameter is out and is never reset.
            bool isOutParameter = false;
            var parameterModifier = ParameterModifier.None;
            var argumentList = new ParameterListDeclarationSyntax();

            foreach (var pi in entryPoint.GetParameters())
            {
                if (isOutParameter == false && pi.IsOut)
                {
                    isOutParameter = true;
                }

                // Each parameter gets its own modifier; for example, parameters (int a, out string
                // b) give None for a and Out for b.
                parameterModifier = pi.IsOut ? ParameterModifier.Out : ParameterModifier.None;

                var param = new ParameterDeclarationSyntax(parameterModifier, pi.ParameterType.FullName, pi.AliasName);

                argumentList.AddParameter(param);
            }

            Type returnType = entryPoint.GetReturnType();

            if (returnType != typeof(void))
            {
                // A non-void return type is exposed as an extra trailing out parameter named
                // Result.
                var param = new ParameterDeclarationSyntax(ParameterModifier.Out, returnType.FullName, "Result");

                argumentList.AddParameter(param);
            }

            IdentifierListSyntax exitPointListSyntax = null;
            IEnumerable<IExitPointBlock> exitPoints = Session.Document.GetBlocks()
                .Where(b => b is IExitPointBlock)
                .Cast<IExitPointBlock>();

            // Exit names are listed only when there are two or more exit points. With one or none
            // the list stays null.
            if (exitPoints.Count() > 1)
            {
                exitPointListSyntax = new IdentifierListSyntax();

                foreach (var exitPoint in exitPoints)
                {
                    exitPointListSyntax.AddIdentifier(new IdentifierSyntax(exitPoint.ExitPointName));
                }
            }

            // Special case: no out parameters, a void return and exactly one exit point that
            // nothing links into yields an out void Result parameter.
            if (!isOutParameter && exitPoints.Count() == 1 && returnType == typeof(void))
            {
                IExitPointBlock exitPointBlock = exitPoints.First();

                if (exitPointBlock.IncomingLinks.Any() == false)
                {
                    var param = new ParameterDeclarationSyntax(ParameterModifier.Out, "void", "Result");
                    argumentList.AddParameter(param);
                }
            }

            var entryPointSyntax = new EntryPointSyntax(
                new IdentifierSyntax(entryPoint.AliasName),
                argumentList, 
                exitPointListSyntax,
                new BodySyntax(true));
            bodySyntax.Add(entryPointSyntax, 1, true);

            // Order matters here: type proxies and pushed data come before the execution chain in
            // the body.
            BlockSyntaxHelper.CreateTypeProxySyntax(block, entryPointSyntax.Body);
            BlockSyntaxHelper.CreatePushedDataSyntax(block, entryPointSyntax.Body);
            BlockSyntaxHelper.CreateChildSyntax(block.DefaultExecutionOutPort, entryPointSyntax.Body);

            entryPointSyntax.Body.AddNewLine();

            return entryPointSyntax;
        }
    }
}
