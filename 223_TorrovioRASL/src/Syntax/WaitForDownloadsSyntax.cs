/*
 * Branching node for the wait-for-downloads keyword. It reports ConnectableWorker as its host
 * type, takes three named inputs and offers five named events. The accessors read the inputs by
 * position from the parameter list: the first counts as the method only if it is an identifier,
 * the second is the start time and the third the timeout.
 */
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Automation;
using Torrovio.RASL.Parser;

namespace Torrovio.RASL.Syntax
{
    public class WaitForDownloadsSyntax : BaseBranchingSyntax
    {
        public WaitForDownloadsSyntax( 
            ParameterListSyntax inputs, BodySyntax bodySyntax) : base(new KeywordSyntax(Keyword.WaitForDownloads), inputs, bodySyntax)
        {
        }

        public override System.Type ConnectableHostType => typeof(ConnectableWorker);

        public override IEnumerable<string> InputPropertyNames => 
                        ["MethodName", "downloadStartTime", "timeout"];
        
        public override IEnumerable<string> EventNames => ["Setup", "Completed", "Interrupted", "NoDownloadStarted", "TimedOut"];

        /// <summary>
        /// Yields null when the inputs are absent or empty, or when the first item is not an
        /// identifier.
        /// </summary>
        public IdentifierSyntax MethodIdentifier => Inputs?.Parameters.FirstOrDefault() as IdentifierSyntax;

        public Syntax DownloadStartTimeSyntax => Inputs?.Parameters.ElementAtOrDefault(1);

        public Syntax TimeoutSyntax => Inputs?.Parameters.ElementAtOrDefault(2);

        public EventHandlerSyntax SetupEventHandler => GetOutEvent("Setup");

        public EventHandlerSyntax GetOutEvent(string eventName)
        {
            return OutEvents.FirstOrDefault(e=>e.EventName == eventName);
        }
    }
}
