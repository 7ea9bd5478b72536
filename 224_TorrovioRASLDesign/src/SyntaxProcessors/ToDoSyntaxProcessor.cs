/*
 * Handles to-do syntax by registering it with the session as a to-do method; it returns null, so
 * no connection block or execution link is created for it.
 */
using Torrovio.RaltaRix;
using Torrovio.RASL.Design.Services;
using Torrovio.RASL.Syntax;

using RaltaRix.Automation;
using RaltaRix.Automation.Architecture;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Primitives;
using RaltaRix.Automation.Resources;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace Torrovio.RASL.Design.SyntaxProcessors {
    [ServiceAttribute(typeof(IToDoSyntaxProcessor), ServiceType.Singleton, SupportedContainers.Automation)]
    public class ToDoSyntaxProcessor : BaseSyntaxProcessor<ToDoSyntax>, IToDoSyntaxProcessor {

        public ToDoSyntaxProcessor(IMemberService memberService) : base(memberService) { }

        protected internal override IConnectionBlock InternalProcessSyntax(ToDoSyntax syntax) {
            Session.RegisterToDoMethod(syntax);
            return null;
        }
    }
}
