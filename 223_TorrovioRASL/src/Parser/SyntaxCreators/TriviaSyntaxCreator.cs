/*
 * Turns a block made entirely of trivia, including an empty block, into a SyntaxTrivia that holds
 * its text. Any non-trivia token makes it decline and leaves the block to other creators.
 */
using System;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;
namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(ITriviaSyntaxCreator))]
// ReSharper disable once IdentifierTypo
public class TriviaSyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<SyntaxTrivia>(syntaxFactory),
		ITriviaSyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Low;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		if (tokens.NonTrivia.IsEmpty())
		{
			syntax = new SyntaxTrivia(tokens.ToString());
			return true;
		}

		syntax = null;
		return false;
	}
}
