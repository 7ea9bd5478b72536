/*
 * Emits a new-object statement for a constructor block. Each body fitting that has an input port
 * contributes one argument, taken from whatever is connected to that port. The statement names the
 * constructed type's full name and the block's constructor name, and it is appended to the parent
 * body.
 */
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
    /// Implements <see cref="IConstructorBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IConstructorBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class ConstructorBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableConstructor>, IConstructorBlockSyntaxCreator
    {
        /// <summary>
        /// Internals the create block syntax.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IConstructorBlock constructorBlock = (IConstructorBlock)block;

            var arguments = new ParameterListSyntax();

            foreach (IFittingBlock item in constructorBlock.GetBodyFittings())
            {
                // Fittings without an input port add no argument.
                if (item.InPort != null)
                {
                    Syntax inSyntax = BlockSyntaxHelper.GetAssignmentSyntax(item.InPort);

                    if (inSyntax == null)
                    {
                        // An unconnected input still takes an argument slot as a placeholder, so
                        // later arguments keep their positions.
                        inSyntax = new NotConnectedSyntax();
                    }

                    arguments.AddParameter(inSyntax);
                }
            }

            if (!arguments.Parameters.Any())
            {
                // With no arguments the list is null rather than empty.
                arguments = null;
            }

            // The connectable is cast directly, so anything other than a ConnectableConstructor
            // throws here.
            var ctorType = new IdentifierSyntax(((ConnectableConstructor)constructorBlock.Connectable).ConstructType.FullName);
            var ctorName = new IdentifierSyntax(constructorBlock.ConstructorName);
            var newSyntax = new NewSyntax(ctorType, ctorName, arguments, new BodySyntax());

            newSyntax.AddEndOfStatement();

            bodySyntax.Add(newSyntax);

            return newSyntax;
        }
    }
}
