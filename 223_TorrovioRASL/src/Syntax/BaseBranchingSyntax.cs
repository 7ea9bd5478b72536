using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.RASL.Syntax
{
    /// <summary>
    /// A statement that runs a connectable host (a loop, a wait) and branches into the handlers of
    /// its events: keyword(inputs) [initializer] { on(Event) { ... } ... }.
    /// </summary>
    public abstract class BaseBranchingSyntax : BaseBlockSyntax, IBodyContainer
    {
        protected BaseBranchingSyntax(KeywordSyntax keyword, ParameterListSyntax inputs, BodySyntax body)
        {
            if (keyword == null)
            {
                throw new ArgumentNullException(nameof(keyword));
            }

            this.Inputs = inputs ?? new ParameterListSyntax();
            this.Body = body ?? new BodySyntax();

            this.SyntaxParts.Add(keyword);
            this.SyntaxParts.Add(this.Inputs);
            this.SyntaxParts.AddNewLine();
            this.SyntaxParts.Add(this.Body);
        }

        public ParameterListSyntax Inputs { get; }
        public BodySyntax Body { get; }
        public InitializerSyntax Initializer => this.SyntaxParts.OfType<InitializerSyntax>().FirstOrDefault();

        /// <summary>
        /// The event handlers placed directly in the body.
        /// </summary>
        public IEnumerable<EventHandlerSyntax> OutEvents => this.Body.SyntaxParts.OfType<EventHandlerSyntax>();

        public abstract Type ConnectableHostType { get; }
        public abstract IEnumerable<string> InputPropertyNames { get; }
        public abstract IEnumerable<string> EventNames { get; }
    }
}
