using System;
using System.Linq;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Service = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.RASL.Parser.SyntaxCreators;

[Service(typeof(IParameterListDeclarationSyntaxCreator))]
// ReSharper disable once IdentifierTypo
public class ParameterListDeclarationSyntaxCreator(ISyntaxFactory syntaxFactory)
	: BaseSyntaxCreator<ParameterListDeclarationSyntax>(syntaxFactory),
		IParameterListDeclarationSyntaxCreator
{
	public override SyntaxCreatorPriority Priority => SyntaxCreatorPriority.Medium;

	protected internal override bool TryCreateInternal(
		TokenBlock tokens,
		Type parentSyntaxType,
		out Syntax.Syntax? syntax
	)
	{
		syntax = null;
		if (
			!typeof(ParameterizedFunctionSyntax).IsAssignableFrom(parentSyntaxType)
			&& !typeof(ToDoSyntax).IsAssignableFrom(parentSyntaxType)
		)
		{
			return false;
		}

		var openParenthesisToken = tokens.First();
		if (openParenthesisToken.TokenType != TokenType.OpenParenthesis)
		{
			return false;
		}

		// Takes the first ')' after the '('. ParameterizedFunctionSyntaxCreator already hands over
		// a block that ends at the ')' matching its '('.
		var closeParenthesisToken = tokens.Next(
			openParenthesisToken,
			TokenType.CloseParenthesis
		);
		if (closeParenthesisToken == null)
		{
			// Throws rather than returning false, so parsing stops here with a position just past
			// the '('.
			throw new SyntaxException("Expected ')'", openParenthesisToken.RightIndex);
		}

		var tokensBetween = tokens.Between(openParenthesisToken, closeParenthesisToken);
		var parameterDeclarationListSyntax = new ParameterListDeclarationSyntax();
		foreach (var parameterDeclarationTokens in tokensBetween.Split(TokenType.Comma))
		{
			var trimmedToken = parameterDeclarationTokens.TrimTrivia(
				out var leadingTrivia,
				out var trailingTrivia
			);

			if (CreateChildSyntax(trimmedToken) is not ParameterDeclarationSyntax syntaxResult)
			{
				throw new SyntaxException(
					"Expected parameter declaration syntax.",
					parameterDeclarationTokens.First().Index
				);
			}

			parameterDeclarationListSyntax.AddParameter(syntaxResult);
			// Trivia is reapplied only when present, so a tight list such as "(a,b)" leaves each
			// parameter's own trivia untouched.
			if (leadingTrivia.Any())
			{
				syntaxResult.ReplaceLeadingTrivia(leadingTrivia.ToString());
			}

			if (trailingTrivia.Any())
			{
				syntaxResult.ReplaceTrailingTrivia(trailingTrivia.ToString());
			}
		}

		syntax = parameterDeclarationListSyntax;

		return true;
	}
}
