/*
 * Builds wait syntax for blocks whose host derives from BaseWaitControl, using every fitting
 * except the default execution output. Data inputs become parameters. Each connected execution
 * output becomes an event handler named after the input recorded for the same fitting, and holds a
 * type proxy followed by the child syntax. The Timeout value is written as an initializer only
 * when it is neither edited, linked nor equal to its declared default.
 */
using RaltaRix.Automation.Design;
using RaltaRix.Controls.Threading;
using Torrovio.RASL.Syntax;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = Torrovio.RASL.Syntax.Syntax;

    public abstract class BaseWaitBlockSyntaxCreator<T> : BaseBlockSyntaxCreator<T> where T : BaseWaitControl
    {
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            IStandardConnectionBlock waitBlock = (IStandardConnectionBlock)block;

            BaseWaitSyntax waitSyntax = CreateSyntax();
            bodySyntax.Add(waitSyntax, startNewLine: true);

            // Leaving out the default out port keeps the continuation after the wait out of the
            // event handlers; the base class follows that port instead.
            List<IFittingBlock> allFittings = waitBlock.GetAllFittings().Where(f => !ReferenceEquals(f.OutPort, waitBlock.DefaultExecutionOutPort)).ToList();
            IEditableFittingBlock timeoutFitting = null;

            var inputNames = new Dictionary<IFittingBlock, string>();
            var inputFittings = from f in allFittings where f.InPort != null && f.InPort.PortStyle == ConnectionPortStyle.Data select f;
            foreach (IFittingBlock fittingBlock in inputFittings)
            {
                Syntax inputSyntax = BlockSyntaxHelper.GetAssignmentSyntax(fittingBlock.InPort);
                waitSyntax.ParameterList.AddParameter(inputSyntax);

                // The Timeout input is kept for the default-value check below, and its handler is
                // named by member name rather than by the rendered assignment text.
                if (fittingBlock.DefaultMemberName == "Timeout")
                {
                    timeoutFitting = (IEditableFittingBlock)fittingBlock;
                    inputNames.Add(fittingBlock, "Timeout");
                }
                else
                {
                    inputNames.Add(fittingBlock, inputSyntax.ToString());
                }
            }

            var eventFittings = from f in allFittings where f.OutPort != null && f.OutPort.PortStyle == ConnectionPortStyle.Execution && f.OutPort.OutgoingLinks.Any() select f;
            foreach (IFittingBlock fittingBlock in eventFittings)
            {
                // An event fitting takes its handler name from the input entry for the same
                // fitting, so it must carry both a data in port and a connected execution out
                // port.
                string eventName = inputNames[fittingBlock];
                EventHandlerSyntax eventSyntax = new EventHandlerSyntax(eventName);
                waitSyntax.Body.Add(eventSyntax, startNewLine: true);

                BlockSyntaxHelper.CreateTypeProxySyntax(block, eventSyntax.Body);

                BlockSyntaxHelper.CreateChildSyntax(fittingBlock.OutPort, eventSyntax.Body);
                eventSyntax.Body.AddNewLine();
            }

            // An unedited, unconnected Timeout is written only when it differs from the library default value
            if (!timeoutFitting.Edited && !timeoutFitting.InPort.IncomingLinks.Any())
            {
                // Reads the control's current Timeout by reflection and compares it with any
                // DefaultValue attribute. For example, a timeout of 5000 against a default of 1000
                // emits Timeout = 5000, equal values emit nothing, and a missing attribute always
                // emits the value.
                PropertyInfo timeoutProperty = typeof(BaseWaitControl).GetProperty("Timeout");
                int timeout = (int)timeoutProperty.GetValue(block.Connectable);
                DefaultValueAttribute defaultValueAttribute = timeoutProperty.GetCustomAttribute<DefaultValueAttribute>();

                if (defaultValueAttribute == null || (int)defaultValueAttribute.Value != timeout)
                {
                    InitializerSyntax initializerSyntax = new InitializerSyntax();
                    initializerSyntax.AddAssignment(new AssignmentSyntax("Timeout", new NumericLiteralSyntax(timeout)));
                    waitSyntax.SyntaxParts.InsertAfter(waitSyntax.ParameterList, TriviaFactory.Space, initializerSyntax);
                }
            }

            return waitSyntax;
        }

        protected abstract BaseWaitSyntax CreateSyntax();
    }
}
