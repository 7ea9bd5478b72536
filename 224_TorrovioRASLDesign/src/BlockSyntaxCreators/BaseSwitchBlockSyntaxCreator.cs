/*
 * Builds switch syntax for blocks whose host derives from BaseSwitch; the concrete syntax comes
 * from CreateSyntax. Data input fittings become parameters, and each execution output with at
 * least one outgoing link becomes a case that the helper fills. A Name initializer taken from the
 * site name is then inserted after the parameter list.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Controls;
using Torrovio.RASL.Syntax;
using System.Linq;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    public abstract class BaseSwitchBlockSyntaxCreator<T> : BaseBlockSyntaxCreator<T> where T : BaseSwitch
    {
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IStandardConnectionBlock switchBlock = (IStandardConnectionBlock)block;

            BaseSwitchSyntax switchSyntax = CreateSyntax();
            // The switch is added to the body first and filled in afterwards, so its cases and
            // children are built inside a node that is already attached.
            bodySyntax.Add(switchSyntax, startNewLine: true);

            var inputFittings = from f in switchBlock.GetBodyFittings() where f.InPort != null && f.InPort.PortStyle == ConnectionPortStyle.Data select f;
            foreach (IFittingBlock fittingBlock in inputFittings)
            {
                Syntax inputSyntax = BlockSyntaxHelper.GetAssignmentSyntax(fittingBlock.InPort);
                switchSyntax.ParameterList.AddParameter(inputSyntax);
            }

            var eventFittings = from f in switchBlock.GetBodyFittings() where f.OutPort != null && f.OutPort.PortStyle == ConnectionPortStyle.Execution && f.OutPort.OutgoingLinks.Any() select f;
            foreach (IFittingBlock eventFitting in eventFittings)
            {
                SyntaxNode syntaxNode;
                BodySyntax targetBody;

                // Text of exactly "Default" makes the default case; any other text becomes the
                // case identifier, so a fitting labelled Approved yields a case on Approved.
                if (eventFitting.ActualText == "Default")
                {
                    syntaxNode = new DefaultCaseSyntax();
                    targetBody = ((DefaultCaseSyntax)syntaxNode).Body;
                }
                else
                {
                    syntaxNode = new CaseSyntax(new IdentifierSyntax(eventFitting.ActualText));
                    targetBody = ((CaseSyntax)syntaxNode).Body;
                }

                switchSyntax.Body.Add(syntaxNode, startNewLine: true);

                BlockSyntaxHelper.CreateChildSyntax(eventFitting.OutPort, targetBody);
                targetBody.AddNewLine();
            }

            InitializerSyntax initializerSyntax = new InitializerSyntax();
            initializerSyntax.AddAssignment(new AssignmentSyntax("Name", new StringLiteralSyntax(switchBlock.Connectable.Site.Name)));
            // Inserted after the parameter list with a space, this gives the switch its site name.
            switchSyntax.SyntaxParts.InsertAfter(switchSyntax.ParameterList, TriviaFactory.Space, initializerSyntax);

            return switchSyntax;
        }

        protected abstract BaseSwitchSyntax CreateSyntax();
    }
}
