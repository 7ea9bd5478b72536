/*
 * Builds an if statement from a comparison block that tests a data input against a static value.
 * The static value becomes a literal syntax chosen by its type, and the operator token is chosen
 * from the concrete operator class. The resulting IfSyntax is added to the parent body before its
 * true and false branches are filled through BlockSyntaxHelper.CreateChildSyntax. Bool decision
 * blocks always compare with equality.
 */
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Controls.ComparisonOperators;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using System;
using System.Linq;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = global::Torrovio.RASL.Syntax.Syntax;

    /// <summary>
    /// Implements <see cref="ICompareBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(ICompareBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class CompareBlockSyntaxCreator : BaseBlockSyntaxCreator<CompareToStaticValue>, ICompareBlockSyntaxCreator
    {
        /// <summary>
        /// Determines whether this instance handles the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <exception cref="System.ArgumentNullException">block</exception>
        public override bool HandlesBlock(IConnectionBlock block)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            // Accepts both static-value comparisons and bool decisions. Either kind must also
            // implement IComparisonBlock, because InternalCreateBlockSyntax casts the block to it.
            return block.Connectable is CompareToStaticValue || block.Connectable is ConnectableBoolDecision;
        }

        /// <summary>
        /// Internals the create block syntax.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            // Direct cast: a block that is not an IComparisonBlock throws InvalidCastException
            // here.
            IComparisonBlock comparableBlock = (IComparisonBlock)block;

            comparableBlock.GetStaticValueInfo(out bool untyped, out Type valueType, out object value);
            Syntax comparedToSyntax;

            // A missing static value becomes a not-connected placeholder instead of a literal.
            if (value == null)
            {
                comparedToSyntax = new NotConnectedSyntax();
            }
            else if (valueType == typeof(string))
            {
                // For example, the string value abc becomes a string literal with the text abc.
                comparedToSyntax = new StringLiteralSyntax($"{value}");
            }
            else if (valueType == typeof(bool))
            {
                comparedToSyntax = new BooleanLiteralSyntax(value.ToString());
            }
            else if (valueType == typeof(DateTime))
            {
                comparedToSyntax = new DateTimeLiteralSyntax(value.ToString());
            }
            else if (valueType == typeof(System.Drawing.Color))
            {
                comparedToSyntax = new ColorLiteralSyntax(value.ToString());
            }
            else
            {
                // Any other type falls through to a numeric literal built from ToString; for
                // example, an int 5 becomes NumericLiteralSyntax("5").
                comparedToSyntax = new NumericLiteralSyntax(value.ToString());
            }

            Syntax inputAssignmentSyntax = BlockSyntaxHelper.GetAssignmentSyntax(comparableBlock.DataPort);
            // Bool decision blocks test the input for equality with the static value. Otherwise
            // the cast to CompareToStaticValue selects the operator.
            ComparisonToken comparisonToken = block is BoolDecisionBlock 
                    ? new EqualsToken()
                    : GetComparisonToken((CompareToStaticValue)comparableBlock.Connectable);

            // An else body exists only when the false port has outgoing links, so an unused false
            // branch emits no else.
            BodySyntax elseSyntax = comparableBlock.FalsePort.OutgoingLinks.Any()
                    ? new BodySyntax()
                    : null;
            IfSyntax ifSyntax = new IfSyntax(
                inputAssignmentSyntax, 
                comparisonToken, 
                comparedToSyntax,
                new BodySyntax(), 
                elseSyntax);
            // The if statement is attached to the parent before its branches are filled.
            bodySyntax.Add(ifSyntax);

            // The if body is always created but stays empty when nothing hangs off the true port.
            if (comparableBlock.TruePort.OutgoingLinks.Any())
            {
                BlockSyntaxHelper.CreateChildSyntax(comparableBlock.TruePort, ifSyntax.IfBody);
                ifSyntax.IfBody.AddNewLine();
            }

            if (elseSyntax != null)
            {
                BlockSyntaxHelper.CreateChildSyntax(comparableBlock.FalsePort, elseSyntax);
                elseSyntax.AddNewLine();
            }

            return ifSyntax;
        }

        /// <summary>
        /// Maps the operator class to its token by type tests in a fixed order. Any class not
        /// matched by the first five checks yields less-than-or-equal.
        /// </summary>
        private ComparisonToken GetComparisonToken(CompareToStaticValue connectableHost)
        {
            if (connectableHost is Equals)
            {
                return new EqualsToken();
            }

            if (connectableHost is DoesNotEqual)
            {
                return new NotEqualsToken();
            }

            if (connectableHost is GreaterThan)
            {
                return new GreaterThanToken();
            }

            if (connectableHost is GreaterThanOrEqualTo)
            {
                return new GreaterThanOrEqualsToken();
            }

            if (connectableHost is LessThan)
            {
                return new LessThanToken();
            }

            return new LessThanOrEqualsToken();
        }
    }
}
