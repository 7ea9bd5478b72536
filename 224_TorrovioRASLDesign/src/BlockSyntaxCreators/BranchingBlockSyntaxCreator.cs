/*
 * Builds branching syntax for any connectable host, where the subclass decides which inputs and
 * events the branch understands. Empty input and output containers are handed to
 * CreateBranchingSyntax. Only fittings named in the syntax's InputPropertyNames or EventNames are
 * then processed: data inputs go into the parameters and connected execution outputs into named
 * event handlers. After a Name initializer is inserted, OnProcessingComplete continues from the
 * default out port, which is why HandlesChildProcessing is true.
 */
using RaltaRix.Automation.Design;
using Torrovio.RASL.Syntax;
using System.Linq;
using RaltaRix.Automation;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    public abstract class BranchingBlockSyntaxCreator<T> : BaseBlockSyntaxCreator<T>, IBranchingBlockSyntaxCreator where T : ConnectableHost
    {
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IStandardConnectionBlock standardBlock = (IStandardConnectionBlock)block;

            ParameterListSyntax inputs = new ParameterListSyntax();
            BodySyntax outputs = new BodySyntax();

            BaseBranchingSyntax branchingSyntax = CreateBranchingSyntax(inputs, outputs);
            bodySyntax.Add(branchingSyntax, startNewLine: true);

            // The query is deferred, so each loop below re-runs the filter; all inputs are added
            // before any handler is built.
            var eligibleFittings = from f in standardBlock.GetAllFittings() where ShouldProcessFitting(f, branchingSyntax) select f;

            foreach (IFittingBlock fitting in eligibleFittings)
            {
                if (fitting.InPort != null && fitting.InPort.PortStyle == ConnectionPortStyle.Data)
                {
                    Syntax inputSyntax = BlockSyntaxHelper.GetAssignmentSyntax(fitting.InPort);
                    inputs.AddParameter(inputSyntax);
                }
            }

            foreach (IFittingBlock fitting in eligibleFittings)
            {
                if (fitting.OutPort != null && fitting.OutPort.PortStyle == ConnectionPortStyle.Execution && fitting.OutPort.OutgoingLinks.Any())
                {
                    EventHandlerSyntax eventHandlerSyntax = new EventHandlerSyntax(fitting.ActualText);
                    outputs.Add(eventHandlerSyntax, startNewLine: true);

                    BlockSyntaxHelper.CreateChildSyntax(fitting.OutPort, eventHandlerSyntax.Body);
                    eventHandlerSyntax.Body.AddNewLine();
                }
            }

            // A trailing blank line is added after the handlers, even when there are none.
            outputs.AddNewLine();

            InitializerSyntax initializerSyntax = new InitializerSyntax();
            initializerSyntax.AddAssignment(new AssignmentSyntax("Name", new StringLiteralSyntax(standardBlock.Connectable.Site.Name)));
            branchingSyntax.SyntaxParts.InsertAfter(branchingSyntax.Inputs, TriviaFactory.Space, initializerSyntax);

            // Runs once the branch and its name are complete; an override that skips the base call
            // must follow the default output itself, because the base class will not.
            OnProcessingComplete(block, branchingSyntax, bodySyntax);

            return branchingSyntax;
        }

        protected abstract BaseBranchingSyntax CreateBranchingSyntax(ParameterListSyntax inputs, BodySyntax body);

        protected internal virtual void OnProcessingComplete(IConnectionBlock block, BaseBranchingSyntax branchingSyntax, BodySyntax parentBodySyntax) => BlockSyntaxHelper.CreateChildSyntax(block.DefaultExecutionOutPort, parentBodySyntax);

        protected internal override bool HandlesChildProcessing => true;

        /// <summary>
        /// Edited fittings are matched by DefaultMemberName and unedited ones by ActualText. For
        /// example, an edited fitting shown as Approve with member name Yes is kept when EventNames
        /// contains Yes.
        /// </summary>
        private bool ShouldProcessFitting(IFittingBlock fittingBlock, BaseBranchingSyntax branchingSyntax)
        {
            if (fittingBlock is IEditableFittingBlock editableFittingBlock && editableFittingBlock.Edited)
            {
                return branchingSyntax.InputPropertyNames.Contains(fittingBlock.DefaultMemberName) || branchingSyntax.EventNames.Contains(fittingBlock.DefaultMemberName);
            }
            else
            {
                return branchingSyntax.InputPropertyNames.Contains(fittingBlock.ActualText) || branchingSyntax.EventNames.Contains(fittingBlock.ActualText);
            }
        }
    }
}
