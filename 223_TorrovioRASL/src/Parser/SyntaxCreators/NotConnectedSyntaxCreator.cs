/*
 * Recognizes the not-connected placeholder `_` and yields a NotConnectedSyntax. The placeholder
 * may stand alone or follow a cast prefix such as `(Type) _`, in which case the node carries the
 * cast type name.
 */
using System;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RASL.Parser;
using Torrovio.RASL.Parser.SyntaxCreators;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;

namespace Torrovio.RASL.Parser.SyntaxCreators
{
    [Service(typeof(INotConnectedSyntaxCreator), Type = ServiceType.Prototype)]
    public class NotConnectedSyntaxCreator : BaseSyntaxCreator<NotConnectedSyntax>, INotConnectedSyntaxCreator
    {
        public NotConnectedSyntaxCreator(ISyntaxFactory syntaxFactory)
            : base(syntaxFactory)
        {
        }

        public override SyntaxCreatorPriority Priority
        {
            get
            {
                return SyntaxCreatorPriority.Medium;
            }
        }

        protected internal override bool TryCreateInternal(TokenBlock tokens, Type parentSyntaxType, out Syntax.Syntax syntax)
        {
            // Count includes trivia, so the bare form matches only a single `_` token with nothing
            // around it.
            if (tokens.Count == 1 && tokens.First().Value == "_")
            {
                syntax = new NotConnectedSyntax();
                return true;
            }

            // Only non-trivia tokens are counted after the cast, so whitespace between `)` and `_`
            // is allowed.
            if (TryExtractCastPrefix(tokens, out string castTypeName, out TokenBlock innerTokens)
                && innerTokens.NonTrivia.Count == 1
                && innerTokens.NonTrivia[0].Value == "_")
            {
                syntax = new NotConnectedSyntax(castTypeName);
                return true;
            }

            syntax = null;
            return false;
        }
    }
}
