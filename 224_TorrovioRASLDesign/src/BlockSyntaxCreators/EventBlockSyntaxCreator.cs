/*
 * Converts event blocks into event handler syntax. The handler is named through the identifier
 * resolution service and gets parameter names from the event's delegate. It is then added to the
 * parent body and receives, in order, type proxies, pushed data, the execution chain from the
 * default out port, decision syntax and finally assignments for data that flows into the event
 * block. Non-standard events that are also wait-for-event blocks are not matched here.
 */
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Design.BlockSyntaxCreators
{
    using Syntax = global::Torrovio.RASL.Syntax.Syntax;

    /// <summary>
    /// Implements <see cref="IEventBlockSyntaxCreator"/>.
    /// </summary>
    [Service(typeof(IEventBlockSyntaxCreator), ServiceType.Singleton, SupportedContainers.AutomationObject)]
    public class EventBlockSyntaxCreator : BaseBlockSyntaxCreator<ConnectableEvent>, IEventBlockSyntaxCreator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventBlockSyntaxCreator"/> class.
        /// </summary>
        /// <param name="blockIdentifierResolutionService">The block identifier resolution service.</param>
        public EventBlockSyntaxCreator(IBlockIdentifierResolutionService blockIdentifierResolutionService)
        {
            // The service resolves both the handler name and the member names targeted by incoming
            // data.
            mBlockIdentifierResolutionService = blockIdentifierResolutionService;
        }

        /// <summary>
        /// Gets a value indicating whether this instance handles child processing.
        /// </summary>
        protected internal override bool HandlesChildProcessing => true;

        /// <summary>
        /// Determines whether this instance handles the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        public override bool HandlesBlock(IConnectionBlock block)
        {
            // Matches plain event blocks, and non-standard events except those that are also
            // wait-for-event. A null block reaches block.Connectable and throws
            // NullReferenceException.
            return block is EventBlock || (block.Connectable is NonStandardEvent && (block.Connectable is IWaitForEvent) == false);
        }

        /// <summary>
        /// Internals the create block syntax.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="bodySyntax">The body syntax.</param>
        protected internal override Syntax InternalCreateBlockSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            // The name depends on both the block and the session's automation id.
            string eventName = mBlockIdentifierResolutionService.GetIdentifierName(block, Session.AutomationId);
            var eventCreationSyntax = new EventHandlerSyntax(eventName);

            // Parameter names go onto the event identifier before the handler is attached to the
            // body.
            AddEventParameterNames(block, eventCreationSyntax.EventIdentifier);

            bodySyntax.Add(eventCreationSyntax);

            BlockSyntaxHelper.CreateTypeProxySyntax(block, eventCreationSyntax.Body);
            BlockSyntaxHelper.CreatePushedDataSyntax(block, eventCreationSyntax.Body);
            BlockSyntaxHelper.CreateChildSyntax(block.DefaultExecutionOutPort, eventCreationSyntax.Body);
            // Decision syntax follows the execution chain in the handler body.
            BlockSyntaxHelper.CreateDecisionSyntax(block, eventCreationSyntax.Body);

            // Incoming data assignments are emitted last, after all child syntax.
            CreateInputDataSyntax(block, eventCreationSyntax.Body);

            eventCreationSyntax.Body.AddNewLine();

            return eventCreationSyntax;
        }

        private static void AddEventParameterNames(IConnectionBlock block, EventIdentifierSyntax eventIdentifier)
        {
            // Only connectables whose member is an EventInfo get parameter names; otherwise the
            // identifier keeps none.
            EventInfo eventInfo = (block.Connectable?.MemberInfo as EventInfo);

            if (eventInfo == null)
            {
                return;
            }

            // The delegate's Invoke method describes the handler signature.
            MethodInfo eventInvokeMethod = eventInfo.EventHandlerType?.GetMethod("Invoke");
            if (eventInvokeMethod == null)
            {
                return;
            }

            if (block.Connectable is NonStandardEvent)
            {
                // Non-standard events keep the delegate's own parameter names; for example, a
                // delegate (int code, string text) gives code and text.
                AddNonStandardEventParameterNames(eventInvokeMethod, eventIdentifier);
                return;
            }

            AddStandardEventParameterNames(eventInvokeMethod, eventIdentifier);
        }

        private static void AddNonStandardEventParameterNames(MethodInfo invokeMethod, EventIdentifierSyntax eventIdentifier)
        {
            ParameterInfo[] parameters = invokeMethod.GetParameters();

            foreach (ParameterInfo parameterInfo in parameters)
            {
                eventIdentifier.AddParameterName(parameterInfo.Name);
            }
        }

        /// <summary>
        /// Standard events always get the two names sender and args, whatever the delegate's
        /// signature.
        /// </summary>
        private static void AddStandardEventParameterNames(MethodInfo invokeMethod, EventIdentifierSyntax eventIdentifier)
        {
            eventIdentifier.AddParameterName("sender");
            eventIdentifier.AddParameterName("args");
        }

        private void CreateInputDataSyntax(IConnectionBlock block, BodySyntax bodySyntax)
        {
            // Each incoming data link becomes one assignment: the target member comes from the
            // port the link enters, and the value from the port it leaves.
            foreach (var incomingLink in block.IncomingLinks.Where(l => l.IsDataLink))
            {
                string memberName = mBlockIdentifierResolutionService.GetIdentifierName(incomingLink.ToConnectionPort, Session.AutomationId);
                IdentifierSyntax destinationMemberSyntax = new IdentifierSyntax(memberName);

                Syntax outputDataSyntax = BlockSyntaxHelper.GetPortSyntax(incomingLink.FromConnectionPort);
                var assignmentSyntax = new AssignmentSyntax(destinationMemberSyntax, outputDataSyntax);
                assignmentSyntax.AddEndOfStatement();

                // Exactly one space is set on each side of the assignment token.
                assignmentSyntax.AssignmentToken.ReplaceLeadingTrivia(TriviaFactory.Space);
                assignmentSyntax.AssignmentToken.ReplaceTrailingTrivia(TriviaFactory.Space);

                bodySyntax.Add(assignmentSyntax);
            }
        }

        private readonly IBlockIdentifierResolutionService mBlockIdentifierResolutionService;
    }
}
