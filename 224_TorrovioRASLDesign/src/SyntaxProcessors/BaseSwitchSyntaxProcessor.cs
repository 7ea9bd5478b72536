/*
 * Builds a switch-style designer block from switch syntax. It adds a flexible host block, maps the
 * parameters onto its body fittings by position and links execution in. It then gives each case a
 * fitting whose value is the case label converted to the type of the property that feeds the Input
 * fitting. Each case body and the default body are chained from their own out port, and the
 * default out port is restored at the end. Subclasses supply the host type.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Reflection;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RASL.Syntax;
using System;
using System.Linq;
using System.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    public abstract class BaseSwitchSyntaxProcessor<T> : BaseSyntaxProcessor<T>
        where T : BaseSwitchSyntax {
        /// <summary>
        /// Conversion service that turns case label text into values of the switched-on property
        /// type.
        /// </summary>
        private ITypeConversionService dc;

        protected abstract Type ConnectableHostType {
            get;
        }

        #region Constructors

        protected BaseSwitchSyntaxProcessor(IMemberService memberService, ITypeConversionService conversionService)
            : base(memberService) {
            dc = conversionService;
        }

        #endregion

        #region Methods

        protected internal override IConnectionBlock InternalProcessSyntax(T syntax) {
            IFlexFittingBlock switchBlock = (IFlexFittingBlock)this.Session.Designer.AddConnectableHost(this.ConnectableHostType, true);

            // process any attributes of the connectable
            this.SyntaxProcessorHelper.ProcessInitializer(switchBlock.Connectable, syntax.Initializer);

            int parameterIndex = 0;

            // Parameters go to body fittings by position, and once the fittings run out the
            // remaining parameters are skipped.
            foreach (Syntax.Syntax parameter in syntax.ParameterList.Parameters) {
                IFittingBlock fitting = switchBlock.GetBodyFittings().ElementAtOrDefault(parameterIndex);

                if (fitting == null) {
                    continue;
                }

                this.SyntaxProcessorHelper.ProcessDataAssignment(
                    switchBlock,
                    fitting.DefaultMemberName,
                    parameter,
                    true);

                parameterIndex++;
            }

            BlockLinkHelperService.CreateExecutionLink(this.Session.LastExecutingBlock, switchBlock, syntax);

            // add the first case
            IFittingBlock fittingBlock = FittingHelperService.GetFitting(switchBlock, "Input");
            // Case values depend on what feeds the Input fitting; without an incoming link no
            // cases or default are built and the bare block is returned.
            IAutomationLink automationLink = fittingBlock.InPort.AutomationLinks.FirstOrDefault();
            if (automationLink == null) {
                return switchBlock;
            }

            // The link's source member must be a property, because any other member kind makes
            // this cast throw.
            var type = ((PropertyInfo)automationLink.FromConnectionPort.MemberInfo).PropertyType;

            // The first case reuses an existing editable fitting if there is one, and every later
            // case adds a fitting; the last one takes the case. E.g. three cases on a block with
            // one editable fitting end with three.
            var addedOnce = true;
            foreach (CaseSyntax caseSyntax in syntax.Cases) {
                var switchFittings = switchBlock.GetBodyFittings().OfType<IEditableFittingBlock>();
                var retVal = switchFittings.FirstOrDefault();
                if (!addedOnce || retVal == null) {
                    switchBlock.AddNewFitting();
                }
                addedOnce = false;

                var fitting = switchBlock.GetBodyFittings().OfType<IEditableFittingBlock>().Last();
                var newCaseSyntax = dc.ConvertTo(caseSyntax.Identifier.Value, type);
                // Quotes around a string result are stripped, so a quoted On becomes On.
                if (newCaseSyntax is string str) {
                    newCaseSyntax = str.Trim('"');
                }
                fitting.SetDefaultValue(newCaseSyntax);

                // Setting the last block and its out port makes the first statement of the case
                // body link from this case's port.
                Session.SetLastBlock(switchBlock);
                Session.SetBlockExecutionOutPort(switchBlock, fitting.OutPort);

                this.SyntaxProcessorHelper.ProcessChildSyntax(caseSyntax.Body);
            }

            // process the default case (if one is available)
            if (syntax.DefaultCase != null) {
                // The default body is chained from the out port of the last body fitting.
                this.Session.SetLastBlock(switchBlock);
                var lastParameterFitting = switchBlock.GetBodyFittings().OfType<IFittingBlock>().Last();
                this.Session.SetLastBlock(switchBlock);
                this.Session.SetBlockExecutionOutPort(switchBlock, lastParameterFitting.OutPort);

                this.SyntaxProcessorHelper.ProcessChildSyntax(syntax.DefaultCase.Body);
            }

            // Restoring the default out port keeps statements after the switch from chaining off a
            // case port.
            this.Session.SetBlockExecutionOutPort(switchBlock, switchBlock.DefaultExecutionOutPort);
            this.Session.SetLastBlock(switchBlock);

            return switchBlock;
        }

        #endregion
    }
}
