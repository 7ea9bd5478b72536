/*
 * Builds a wait block from wait syntax. The first parameter feeds the Timeout fitting, and each
 * later identifier parameter gets its own fitting. Each event handler body is chained from the out
 * port of the fitting that the handler names, with the wait block as the last block. The default
 * out port is restored at the end so the statements that follow continue from it. Subclasses
 * supply the host type.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RASL.Syntax;
using RaltaRix.Reflection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    /// <summary>
    /// Provides the syntax processing logic for all types of waits.
    /// </summary>
    /// <typeparam name="T">The type of wait to apply the processing logic.</typeparam>
    public abstract class BaseWaitSyntaxProcessor<T> : BaseSyntaxProcessor<T>
        where T : BaseWaitSyntax {
        #region Constructors

        protected BaseWaitSyntaxProcessor(IMemberService memberService)
            : base(memberService) {
        }

        #endregion
        protected abstract Type ConnectableHostType {
            get;
        }

        #region Methods

        protected internal override IConnectionBlock InternalProcessSyntax(T syntax) {
            IFlexFittingBlock waitBlock = (IFlexFittingBlock)this.Session.Designer.AddConnectableHost(this.ConnectableHostType, true);

            // At least one parameter is required, and the first one is always the timeout.
            if (!syntax.ParameterList.Parameters.Any()) {
                throw new ApplicationException("Expect at least 1 parameter.");
            }

            // process any attributes of the connectable
            this.SyntaxProcessorHelper.ProcessInitializer(waitBlock.Connectable, syntax.Initializer);

            IFittingBlock timeOutFitting = this.FittingHelperService.GetFitting(waitBlock, "Timeout");
            Syntax.Syntax timeOutFittingParam = syntax.ParameterList.Parameters.First();
            this.SyntaxProcessorHelper.ProcessDataAssignment(waitBlock, timeOutFitting.DefaultMemberName, timeOutFittingParam, true);

            BlockLinkHelperService.CreateExecutionLink(this.Session.LastExecutingBlock, waitBlock, syntax);

            Dictionary<string, IFittingBlock> fittingDictionary = new Dictionary<string, IFittingBlock>();

            // Each remaining parameter must be an identifier. It takes the first non-Timeout
            // fitting with no incoming links, or a new fitting if none is free, so earlier
            // parameters keep their fittings.
            foreach (Syntax.Syntax param in syntax.ParameterList.Parameters.Skip(1)) {
                if (!(param is IdentifierSyntax)) {
                    throw new ApplicationException("Expect IdentifierSyntax.");
                }

                IdentifierSyntax identifierSyntax = (IdentifierSyntax)param;
                IFittingBlock fb = waitBlock.GetBodyFittings().FirstOrDefault(
                    delegate (IFittingBlock f) {
                        return f.DefaultMemberName != "Timeout" && !f.InPort.IncomingLinks.Any();
                    });
                if (fb == null) {
                    fb = waitBlock.AddNewFitting();
                }

                // Keys are the identifier text, so a repeated identifier makes Add throw.
                fittingDictionary.Add(identifierSyntax.Value, fb);
                this.SyntaxProcessorHelper.ProcessDataAssignment(waitBlock, fb.DefaultMemberName, identifierSyntax, true);
            }

            // A handler named Timeout uses the timeout fitting's port; any other name must match a
            // parameter identifier, or an exception is thrown.
            foreach (EventHandlerSyntax handle in syntax.EventHandlers) {
                if (handle.EventIdentifier.Identifier.Value == "Timeout") {
                    this.Session.SetBlockExecutionOutPort(waitBlock, timeOutFitting.OutPort);
                } else {
                    IFittingBlock fitting;
                    if (!fittingDictionary.TryGetValue(handle.EventIdentifier.Identifier.Value, out fitting)) {
                        throw new ApplicationException("Cannot find fitting for " + handle.EventIdentifier.Identifier.Value + ".");
                    }

                    this.Session.SetBlockExecutionOutPort(waitBlock, fitting.OutPort);
                }

                this.Session.SetLastBlock(waitBlock);
                this.SyntaxProcessorHelper.ProcessChildSyntax(handle.Body);
            }

            // Resets to the default out port so that later statements do not chain from the last
            // handler's port.
            this.Session.SetLastBlock(waitBlock);
            this.Session.SetBlockExecutionOutPort(waitBlock, waitBlock.DefaultExecutionOutPort);

            return waitBlock;
        }

        #endregion
    }
}
