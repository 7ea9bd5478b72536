/*
 * Recognises a lone try keyword. The block must have exactly one non-trivia token, and its very
 * first token must be Try, so trivia before try makes it decline. The result is an empty
 * TryKeywordSyntax, and any trivia in the block is not kept.
 */
using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(ITrySyntaxCreator), ServiceType.BestEffort)]
// ReSharper disable once IdentifierTypo
public class TrySyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<TryKeywordSyntax>(syntaxFactory),
		ITrySyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		if (
			tokens.NonTrivia.Count == 1
			&& tokens.First().TokenType == TokenType.Try
		)
		{
			syntax = new TryKeywordSyntax();
			return true;
		}

		syntax = null;
		return false;
	}
}
